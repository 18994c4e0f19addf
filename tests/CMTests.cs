/*
 * Exercises the contact manager through the shared company connection. Tests build records, save
 * them, and read them back through freshly created objects, so the asserts check what came back
 * from storage rather than the objects that were edited. Several tests then delete what they made
 * and check that lookups by number return Basic.IDNull or that row counts drop to zero.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using Xunit;
using WebRightState = DG.EA.BL.CoARCustomerContact.CWebFeatures.WebRightState;

namespace DG.EA.Tests {
    /// <summary>
    /// Joins the xUnit collection whose CompanyFixture creates the company and logs in once, so
    /// these tests run against that database and share its state with the other classes in the
    /// collection.
    /// </summary>
    [Collection("Company")]
    public class CMTests {
        /// <summary>
        /// Read on each access rather than cached, so a test always gets whatever CM object
        /// CoConnection.Instance holds at that moment.
        /// </summary>
        static CoCM CM => CoConnection.Instance.CM;

        /// <summary>
        /// Saves a contact with only the fields the merge and duplicate tests compare: number,
        /// names, email and first phone. The first name is fixed, so PrefFullName is that name
        /// followed by the given last name.
        /// </summary>
        static CoCMContact NewContact(string number, string lastName, string email, string phone) {
            CoCMContact c = CM.CreateContact();
            c.ContactNumber = number; c.LastName = lastName; c.FirstName = "Pat";
            c.PrefFullName = "Pat " + lastName; c.Email = email; c.Phone1 = phone;
            c.Save();
            return c;
        }

        /// <summary>
        /// Round-trips a contact with one category link and one device, checks the two contact
        /// queries, then builds an activity with a follow-up and checks that the parent stays while
        /// its follow-up exists.
        /// </summary>
        [Fact]
        public void ContactWithCategoryDeviceAndActivities() {
            CoCMCategory cat = CM.CreateCategory();
            cat.Category = "VIP-T"; cat.Description = "Important";
            cat.Save();
            // The device type and the activity type are inserted first because the device and the
            // activities below refer to them by the returned IDs.
            int typeID = CoConnection.Instance.TM.InsertDeviceType(new CoTMDeviceType { Description = "Pager-CM", Active = true });
            int activityTypeID = new CoCMActivityType { ActivityType = "Call-T", Description = "Phone call" }.Save();

            CoCMContact c = CM.CreateContact();
            c.ContactNumber = "CM-T1"; c.LastName = "Jones"; c.FirstName = "Ann"; c.PrefFullName = "Ann Jones";
            c.Email = "ann@example.com"; c.OtherEmails = "ann2@example.com"; c.Phone1 = "555-0101";
            // The link is filled from the saved category's ID before it joins the contact, so
            // Categories[0].Category reads back as the category code.
            var link = c.CreateContactCategory(); link.Load(cat.CategoryID);
            c.Categories.Add(link);
            c.Devices.Add(new CoTMDevice { Description = "Work pager", DeviceTypeID = typeID, Identification = "PG-1", DefaultDevice = true });
            c.Save();

            var loaded = CM.CreateContact();
            // GetIdForNumber resolves the contact by its number; the same lookup returns
            // Basic.IDNull at the end, once the contact is deleted.
            loaded.Load(CoCMContact.GetIdForNumber("CM-T1"));
            Assert.Equal(("Ann Jones", "ann@example.com", "ann2@example.com", "555-0101"), (loaded.PrefFullName, loaded.Email, loaded.OtherEmails, loaded.Phone1));
            Assert.Equal((1, "VIP-T"), (loaded.Categories.Count, loaded.Categories[0].Category));
            // DeviceTypeDescription is expected to come from the device type inserted above, since
            // nothing on the device itself sets it.
            Assert.Equal(("PG-1", "Pager-CM", true), (loaded.Devices[0].Identification, loaded.Devices[0].DeviceTypeDescription, loaded.Devices[0].DefaultDevice));

            // GetResults is expected to return false for the query built with true and true for
            // the one built with false; rs is closed after the second call.
            Assert.False(Connection.GetResults(CoCMContact.GetQuery(true), out Results rs));
            Assert.True(Connection.GetResults(CoCMContact.GetQuery(false), out rs));
            Connection.CloseResults(rs);

            CoCMActivity a = CM.Activities.Create();
            a.ContactID = c.ContactID; a.ActivityTypeID = activityTypeID; a.ScheduledDate = DateTime.Today; a.ActivityNotes = "First call";
            a.Save();
            CoCMActivity followUp = CM.Activities.Create();
            // Setting ParentTaskID on the second activity links the pair: reading the first back
            // shows the second's ID as FollowupTaskID and its scheduled date, today plus 7 days,
            // as FollowUpDate.
            followUp.ContactID = c.ContactID; followUp.ActivityTypeID = activityTypeID; followUp.ParentTaskID = a.ID;
            followUp.ScheduledDate = DateTime.Today.AddDays(7);
            followUp.Save();
            CoCMActivity read = CM.Activities[a.ID];
            Assert.Equal(("First call", followUp.ID, DateTime.Today.AddDays(7), "Administrator"), (read.ActivityNotes, read.FollowupTaskID, read.FollowUpDate, read.EnteredBy));
            Assert.True(CM.Activities.HasParent(a.ID));
            // Completing with true stamps today's date as the follow-up's CompletedDate.
            CM.Activities.Complete(followUp.ID, true);
            Assert.Equal(DateTime.Today, CM.Activities[followUp.ID].CompletedDate);

            // Deleting the first activity while the follow-up still refers to it leaves it in
            // place; it is removed only by a second Delete after the follow-up is gone.
            CM.Activities.Delete(a.ID);
            Assert.NotNull(CM.Activities[a.ID]);
            CM.Activities.Delete(followUp.ID);
            CM.Activities.Delete(a.ID);
            Assert.Null(CM.Activities[a.ID]);

            // Deleting the contact is expected to remove its TMDevices rows too, checked by
            // counting rows with its ContactID.
            CM.DeleteContact(c.ContactID);
            Assert.Equal(Basic.IDNull, CoCMContact.GetIdForNumber("CM-T1"));
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "TMDevices", "ContactID = " + c.ContactID));
        }
        /// <summary>
        /// Links a contact to a customer with web rights, checks duplicate detection and the web
        /// login rule, shows a vendor reading its contact fields through the contact, and merges
        /// one contact into the other.
        /// </summary>
        [Fact]
        public void ContactLinksMergeAndDuplicates() {
            CoARCustomer cust = CoConnection.Instance.AR.CreateCustomer();
            cust.CustomerNumber = "CM-CUST"; cust.CustomerName = "Contact customer";
            // The customer's branch is the GLBranches row marked MainBranch, set before the
            // customer is written with UpdateCustomer.
            cust.BranchID = Connection.GetSingleDBValueInt("BranchID", "GLBranches", "MainBranch = 1");
            CoConnection.Instance.AR.UpdateCustomer(cust.CustomerID, cust);
            CoCMContactType type = CM.CreateContactType();
            type.ContactType = "Buyer-T"; type.Description = "Buyer"; type.Save();

            // The two contacts differ in email and in how their phones are punctuated; keep is the
            // contact that the duplicate checks and the merge aim at.
            CoCMContact keep = NewContact("CM-K", "Smith", "smith@example.com", "(555) 010-2000");
            CoCMContact gone = NewContact("CM-G", "Smyth", "smyth@example.com", "555 0102 001");
            // A features row is written for the customer directly in SQL before the link is
            // created, and the new link is expected to start with ServiceCalls not granted and
            // Aging denied.
            Connection.Execute("INSERT INTO WebARCustomerFeatures (CustomerID, Features) VALUES (" + cust.CustomerID + ", 5)");
            CoARCustomerContact cc = gone.CreateCustomerContact(cust.CustomerID);
            Assert.Equal((WebRightState.NotGranted, WebRightState.Denied), (cc.WebFeatures.Values["ServiceCalls"], cc.WebFeatures.Values["Aging"]));
            // Only ServiceCalls changes; after saving and reloading, FeaturesMask is expected to
            // be 4 and the rights left alone keep their states.
            cc.WebFeatures.Values["ServiceCalls"] = WebRightState.Granted;
            cc.ContactTypeID = type.ContactTypeID;
            gone.CustomerContacts.Add(cc);
            gone.Save();
            var read = CM.CreateContact();
            read.Load(gone.ContactID);
            Assert.Equal(("CM-CUST", "Buyer-T", 4), (read.CustomerContacts[0].CustomerNumber, read.CustomerContacts[0].ContactType, read.CustomerContacts[0].WebFeatures.FeaturesMask));
            Assert.Equal((WebRightState.Granted, WebRightState.NotGranted, WebRightState.Denied),
                (read.CustomerContacts[0].WebFeatures.Values["ServiceCalls"], read.CustomerContacts[0].WebFeatures.Values["AccountHistory"], read.CustomerContacts[0].WebFeatures.Values["Quotes"]));

            // Expected results: keep is reported for its email despite the differently punctuated
            // phone and another name; nothing matches once keep's own ID is passed to be skipped;
            // nothing matches with an unknown email, even with keep's phone digits and last name.
            Assert.NotEqual("", CoCMContact.CheckForDuplicates("smith@example.com", "555-010-2000", "Other"));
            Assert.Equal("", CoCMContact.CheckForDuplicates("smith@example.com", "555-010-2000", "Other", keep.ContactID));
            Assert.Equal("", CoCMContact.CheckForDuplicates("nobody@example.com", "555-010-2000", "Smith"));

            // With a web password set, saving with another contact's email throws
            // InformationalException; after switching back to this contact's own email the save
            // goes through.
            read.WebPass = "web-secret";
            read.Email = "smith@example.com";
            Assert.Throws<InformationalException>(() => read.Save());
            read.Email = "smyth@example.com";
            read.Save();
            // The reloaded contact reports the password as set but shows PASSPLACEHOLDER instead
            // of the stored text, and its email serves as WebLogin.
            var web = CM.CreateContact();
            web.Load(gone.ContactID);
            Assert.Equal((true, CoCMContact.PASSPLACEHOLDER, "smyth@example.com"), (web.WebPassIsSet, web.WebPass, web.WebLogin));

            CoAPVendor v = CoConnection.Instance.AP.CreateVendor();
            // Both the vendor's contact and its purchase contact point at keep, so after keep's
            // name and phone change, the vendor read back shows the new values and keep's email
            // without the vendor being saved again.
            v.VendorNumber = "CM-V1"; v.VendorName = "Contact vendor"; v.Active = true; v.ContactID = keep.ContactID; v.PurchaseContactID = keep.ContactID;
            int vendorID = CoConnection.Instance.AP.InsertVendor(v);
            keep.PrefFullName = "Sam Smith"; keep.Phone1 = "555-0199";
            keep.Save();
            CoAPVendor vr = CoConnection.Instance.AP.Vendors[vendorID];
            Assert.Equal(("Sam Smith", "555-0199", "Sam Smith", "smith@example.com"), (vr.Contact, vr.Phone, vr.PurchaseContact, vr.PurchaseEmail));

            // Merging a contact into itself fails and sets severity to 1; merging gone into keep
            // succeeds, removes gone's number and leaves its customer link on keep.
            Results rs = null; int severity = 0;
            Assert.False(read.Merge(keep.ContactID, keep.ContactID, true, ref rs, ref severity));
            Assert.Equal(1, severity);
            Assert.True(read.Merge(gone.ContactID, keep.ContactID, false, ref rs, ref severity));
            Assert.Equal(Basic.IDNull, CoCMContact.GetIdForNumber("CM-G"));
            var merged = CM.CreateContact();
            merged.Load(keep.ContactID);
            Assert.Equal(cust.CustomerID, merged.CustomerContacts[0].CustomerID);
        }
        /// <summary>
        /// Creates, updates and deletes a category, a contact type and an activity type, then
        /// checks that an activity with no contact cannot be saved.
        /// </summary>
        [Fact]
        public void CodesUpdateAndDelete() {
            CoCMCategory cat = CM.CreateCategory();
            cat.Category = "COLD-T"; cat.Save();
            cat.Description = "Cold lead"; cat.Active = false; cat.Save();
            var catRead = CM.CreateCategory();
            catRead.Load(cat.CategoryID);
            Assert.Equal(("COLD-T", "Cold lead", false), (catRead.Category, catRead.Description, catRead.Active));
            CM.DeleteCategory(cat.CategoryID);
            // Loading a deleted ID does not throw; it leaves CategoryID at 0 and Category empty.
            catRead.Load(cat.CategoryID);
            Assert.Equal((0, ""), (catRead.CategoryID, catRead.Category));

            CoCMContactType type = CM.CreateContactType();
            type.ContactType = "Owner-T"; type.Save();
            type.Description = "Owner"; type.Save();
            Assert.Equal(type.ContactTypeID, CoCMContactType.GetIdForNumber("Owner-T"));
            CM.DeleteContactType(type.ContactTypeID);
            Assert.Equal(Basic.IDNull, CoCMContactType.GetIdForNumber("Owner-T"));

            var at = new CoCMActivityType { ActivityType = "Visit-T", SecuredObjectID = "CMContacts" };
            // Save returns the activity type's ID, and saving the same object again after edits
            // returns that same ID rather than a new one.
            int atID = at.Save();
            at.Description = "Site visit"; at.Active = false;
            Assert.Equal(atID, at.Save());
            var atRead = new CoCMActivityType();
            atRead.Load(atID);
            Assert.Equal(("Visit-T", "Site visit", false, "CMContacts"), (atRead.ActivityType, atRead.Description, atRead.Active, atRead.SecuredObjectID));
            atRead.Delete(atID);
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "CMActivityTypes", "ActivityTypeID = " + atID));

            // No ContactID is set, so Save is expected to throw InformationalException.
            CoCMActivity a = CM.Activities.Create();
            a.ActivityTypeID = atID; a.ScheduledDate = DateTime.Today;
            Assert.Throws<InformationalException>(() => a.Save());
        }
    }
}
