/*
 * Exercises tracking configurations, custom attributes and entry types through CoTG, along with
 * custom properties on S/H agents. NewAgentConfig builds the shared setup. It saves a new
 * attribute, then saves an agent tracking configuration whose agent entry type holds an attribute
 * that refers to it. Names get a time suffix from Uniq so that repeated runs don't collide with
 * rows left by earlier runs.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using Xunit;
using Consts = DG.Utils.Consts;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class TGTests {
        static string Uniq(string prefix) => prefix + DateTime.Now.ToString("HHmmssfff");

        /// <summary>A user attribute and an agent tracking configuration that asks for it.</summary>
        static int NewAgentConfig(CoTG tg, out int iAttributeID) {
            CoShTGAttributes a = tg.CreateAttribute(Consts.CO_COLLECT, Consts.DialogOpenMode.CO_OPENADDNEW);
            a.Name = Uniq("Size"); a.Description = "Shirt size";
            iAttributeID = Basic.IDNull;
            // SaveAttribute reports the new attribute's ID through the ref argument, which starts
            // as IDNull.
            tg.SaveAttribute(a, ref iAttributeID);
            CoShTGDataManager dm = tg.CreateDataManager(Consts.CO_UPDATE, Consts.DialogOpenMode.CO_OPENADDNEW, Basic.IDNull);
            dm.TrackingConfigName = Uniq("AGENTS"); dm.TrackingConfigDescription = "Agent properties";
            dm.TrackingGroupID = TG_CONSTANTS.ENTITY_AGENT;
            CoShTGEntryTypes et = tg.CreateEntryType(Consts.CO_UPDATE, Consts.DialogOpenMode.CO_OPENADDNEW, TG_CONSTANTS.GROUP_SH_AGENT);
            // The entry type's attribute refers by ID to the one just saved. It is added to the
            // entry type before the entry type goes into the data manager.
            et.Add(tg.CreateAttribute(Consts.CO_UPDATE, Consts.DialogOpenMode.CO_OPENADDNEW, iAttributeID, Basic.IDNull, Basic.IDNull, et, null, Basic.IDNull, TG_CONSTANTS.ENTITY_AGENT));
            dm.Add(et);
            Assert.True(dm.Save());
            return dm.TrackingConfigID;
        }

        [Fact]
        public void AgentKeepsTheCustomPropertiesOfItsTrackingConfig() {
            // Enables custom properties under the S/H config key before any agent is created.
            Core.SetRegValueInt(Core.REG_ROOT.HKEY_LOCAL_MACHINE, @"Config\S/H", "EnableCustomProperties", 1);
            int iConfigID = NewAgentConfig(new CoTG(), out _);
            CoShAgent agent = CoConnection.Instance.SH.CreateAgent();
            agent.AgentNumber = Uniq("TG"); agent.LastName = "Tracked";
            agent.Save();
            Assert.NotNull(agent.TGProperties);
            // After the configuration is assigned, the first property node takes the value that is
            // checked after reloading.
            agent.TrackingConfigID = iConfigID;
            agent.TGProperties.MoveFirst();
            agent.TGProperties.CurrentNode.textvalue = "XL";
            agent.Save();

            // A separate object loaded by ID shows that the configuration and the value were
            // persisted, not just held on agent.
            var loaded = new CoShAgent();
            loaded.Load(agent.AgentID);
            Assert.Equal(iConfigID, loaded.TrackingConfigID);
            Assert.True(loaded.TGProperties.MoveFirst());
            Assert.Equal("XL", loaded.TGProperties.CurrentNode.textvalue);
        }

        [Fact]
        public void EntryTypeIsCreatedOnceThenUpdatedInPlace() {
            var tg = new CoTG();
            CoShTGEntryTypes et = tg.CreateEntryType(Consts.CO_COLLECT, Consts.DialogOpenMode.CO_OPENADDNEW);
            et.Name = Uniq("Inspected"); et.Description = "Inspection";
            Assert.True(et.Save());
            int id = et.ID;
            Assert.True(id > 0);
            // Reopening in update mode by ID edits the same row instead of inserting another.
            CoShTGEntryTypes edit = tg.CreateEntryType(Consts.CO_COLLECT, Consts.DialogOpenMode.CO_UPDATE, id);
            edit.Name += "-2";
            Assert.True(edit.Save());
            Assert.Equal(edit.Name, Connection.GetSingleDBValueString("EntryName", "ShEntryTypes", "ShEntryTypeID = " + id));
            // Nothing refers to the new entry type, so it is not in use.
            Assert.False(tg.IsEntryTypeInUse(edit));
        }

        [Fact]
        public void AttributeOfAConfigurationIsInUseUntilTheConfigurationIsDeleted() {
            var tg = new CoTG();
            int iConfigID = NewAgentConfig(tg, out int iAttributeID);
            CoShTGAttributes a = tg.CreateAttribute(Consts.CO_COLLECT, Consts.DialogOpenMode.CO_UPDATE, iAttributeID);
            // The configuration's reference keeps the attribute in use. Deleting the configuration
            // frees it, and DeleteAttribute then removes its row.
            Assert.True(tg.IsAttributeInUse(a));
            tg.DeleteTrackingConfig(iConfigID);
            Assert.False(tg.IsAttributeInUse(a));
            Assert.True(tg.DeleteAttribute(a));
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "ShAttributes", "ShAttributeID = " + iAttributeID));
        }
    }
}
