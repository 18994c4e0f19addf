/*
 * Represents a payable voucher, either an A/P voucher with general-ledger lines or a P/O voucher
 * with receipt lines and per-warehouse cost rows, and moves it between the database and memory.
 * Load reads the header, one of the two detail sets, the tax details and the receivable payable.
 * Save rebuilds the receivable payable distributions from those details and the tax, then saves
 * the receivable payable first so its ID can go into the header row. It then inserts the header
 * and detail rows and runs a posting procedure, all in one transaction. Module decides which
 * detail set each method reads and writes. Void reloads a stored voucher, inverts its signs and
 * saves it as an opposite-type voucher applied to the original.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using DG.DB;
using DG.Exceptions;
using DG.Utils;
using static DG.DB.Utils.Core;
using static DG.DB.Utils.Basic;
using DG.DB.Utils;
using Newtonsoft.Json;

namespace DG.EA.BL
{
	using DG.Environment;
	/// <summary>
	/// Voucher business object; Type_AP picks between APDetails and PODetails in Load, Save, Void
	/// and the distribution builder, and the nested kit classes at the end serve
	/// ValidateKitsInvoiceTogether only.
	/// </summary>
	public class CoAPVoucher : CoDGInvoiceBase, ICoCollectable, CoObject
	{
		private const string ME_NAME = "CoAPVoucher";

		/// <summary>
		/// Backing field for ReceivablePayable, which creates it on first read; some methods use
		/// this field directly, but only after the property has already been read in the same call,
		/// so it is never null there.
		/// </summary>
		private CoARAPReceivablePayable _objReceivablePayable;
		/// <summary>
		/// Backing field for the lazily created account protection object returned through
		/// _objProtectionGLID and AccountProtectionGLID.
		/// </summary>
		private DG.DB.Utils.Core.CoGLAcctProtection _m_objProtectionGLID;

		// Header Variables
		public int VoucherID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Holds the "(Next)" placeholder until Save asks the registry counter for a real number;
		/// InitializeFields, SetForCopy, SetForEdit and Void all put the placeholder back so that
		/// the next Save numbers the voucher again.
		/// </summary>
		public string VoucherNumber { get; set; } = String.Empty;
		public string Batch { get; set; } = String.Empty;
		/// <summary>
		/// Save and SaveLimitedEdit accept only "I", "CM" and "DM" and throw for any other value;
		/// together with Module it also picks the default TransactionTypeID.
		/// </summary>
		public string VoucherType { get; set; } = String.Empty;
		/// <summary>
		/// Load reads the extra tax utility rows only for "STP"; Save clears a quote only for "STP"
		/// or "PRV", and Void steps tax cycles back only for "STP".
		/// </summary>
		public string SubType { get; set; } = String.Empty;
		public int VendorID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string VendorNumber { get; set; } = String.Empty;
		public string VendorName { get; set; } = String.Empty;
		/// <summary>
		/// Voucher this one is applied to. Save checks that its vendor matches VendorID and
		/// redistributes its open amounts; Void sets it to the voucher being voided.
		/// </summary>
		public int ApplyToID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string InvoiceNumber { get; set; } = String.Empty;
		public DateTime TransDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		/// <summary>
		/// Period derived from the transaction date; Void recomputes it from the void date and,
		/// when no period is passed in, also copies it into Period before turning it into a posting
		/// period.
		/// </summary>
		public int DatePeriod { get; set; }
		public string PONumber { get; set; } = String.Empty;
		public int Period { get; set; }
		public int TermID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Save writes TermDiscountDate only while this rate is non-zero and writes NULL otherwise,
		/// so a date without a rate is not stored.
		/// </summary>
		public Double TermDiscountRate { get; set; }
		public DateTime TermDiscountDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public DateTime DueDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public int PurchaserID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string Remarks { get; set; } = String.Empty;
		public int GLID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// InitializeFields takes the default A/P branch of the default branch; Save writes it
		/// unchanged.
		/// </summary>
		public int APBranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Filled and saved only when Type_AP is true; PODetails is the counterpart for the P/O
		/// module.
		/// </summary>
		public CoAPVoucherDetails APDetails { get; set; } = new CoAPVoucherDetails();
		public CoPOVoucherDetails PODetails { get; set; } = new CoPOVoucherDetails();
		public int JobID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Set by PopulateReceivablePayableDistributions to the detail total plus tax, and negated
		/// by Void.
		/// </summary>
		public currency Amount { get; set; } = 0;
		/// <summary>
		/// Starts equal to Amount; when ApplyToID is set, Save replaces it with the negated open
		/// amount of the receivable payable after the apply distribution.
		/// </summary>
		public currency Due { get; set; } = 0;
		public currency AdjTotal { get; set; } = 0;
		public currency Allocated { get; set; } = 0;
		/// <summary>
		/// Void clears this on the reversing voucher, and SetVoidID writes NULL into it on the
		/// original.
		/// </summary>
		public int OnHoldCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int DBFileHeaderID { get; set; } = 1;

		// Non Databased Headings
		public string Module { get; set; } = String.Empty;
		/// <summary>
		/// Loaded from the row and used in the void description. Save writes VoucherType, not this
		/// value, into the Source column.
		/// </summary>
		public string Source { get; set; } = String.Empty;
		public string Reference { get; set; } = String.Empty;
		public int NoteFlag { get; set; }
		/// <summary>
		/// IDNull here means no type was set, and the getter then derives one from Module and
		/// VoucherType.
		/// </summary>
		private int _TransactionTypeID = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Returns the stored type when one was set; otherwise maps Module and VoucherType to a
		/// default. For example, with Module "P/O" and VoucherType "CM" it gives 44. Any other
		/// Module or type leaves IDNull.
		/// </summary>
		public override int TransactionTypeID
		{
			get
			{
				int iDefaultID = this._TransactionTypeID;

				if ( iDefaultID == IDNull )
				{
					// Use associated voucher type by default.
					if ( this.Module == "A/P" )
					{
						switch ( this.VoucherType )
						{
							case "I":
								iDefaultID = 40;
								break;
							case "CM":
								iDefaultID = 41;
								break;
							case "DM":
								iDefaultID = 42;
								break;
							default:
								break;
						}
					}
					else if ( this.Module == "P/O" )
					{
						switch ( this.VoucherType )
						{
							case "I":
								iDefaultID = 43;
								break;
							case "CM":
								iDefaultID = 44;
								break;
							case "DM":
								iDefaultID = 45;
								break;
							default:
								break;
						}
					}
				}
				return iDefaultID;
			}
			set
			{
				this._TransactionTypeID = value;
			}
		}
		/// <summary>
		/// The voucher number doubles as the reference number the base class exposes.
		/// </summary>
		public override string ReferenceNumber
		{
			get
			{
				return this.VoucherNumber;
			}
		}
		public int NoteID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// These three snapshots are taken in Load and compared in SaveLimitedEdit to decide
		/// whether an update and an event note are needed.
		/// </summary>
		private string _sOrigDescription = String.Empty;
		private string _sOrigRemarks = String.Empty;
		private string _sOrigPONumber = String.Empty;
		public int TaxCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public currency Tax { get; set; } = 0;
		public DateTime CoverageFromDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public DateTime CoverageToDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		/// <summary>
		/// Save writes this value under the column name TaxUtilityConsumptionTypeID.
		/// </summary>
		public int TaxUtilityTaxConsumptionTypeID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Filled by Load from the header row and by Save from the ID that ReceivablePayable.Save
		/// returns; SetForCopy, SetForEdit and PostCorrecting reset it.
		/// </summary>
		public int ReceivablePayableID { get; set; }
		/// <summary>
		/// True only while Void runs. During that time PopulateReceivablePayableDistributions
		/// returns at once, so Save keeps the receivable payable that Void prepared rather than
		/// rebuilding it.
		/// </summary>
		private bool IsVoid = false;

		public string Description { get; set; }
		public double Quantity { get; set; }
		/// <summary>
		/// Load sets this when the row's own VoidID is filled, which SetVoidID does on an original
		/// once it has been voided.
		/// </summary>
		public bool IsVoided { get; set; }
		/// <summary>
		/// Load sets this when another voucher's VoidID points at this one, which marks a reversing
		/// voucher.
		/// </summary>
		public bool IsVoiding { get; set; }
		public bool ExcludeItemFromTermsDisc { get; set; }
		public bool ExcludeFreightFromTermsDisc { get; set; }

		/// <summary>
		/// Identity used through the collectable interface; it is IDNull until Load or Save sets
		/// VoucherID.
		/// </summary>
		public int ID
		{
			get
			{
				return this.VoucherID;
			}
		}

		/// <summary>
		/// The textual identity is the voucher number, which may still be "(Next)" on an unsaved
		/// voucher.
		/// </summary>
		public string TextID
		{
			get
			{
				return this.VoucherNumber;
			}
		}

		/// <summary>
		/// Always returns the A/P detail list, even for a P/O voucher.
		/// </summary>
		public CoAPVoucherDetails Details
		{
			get
			{
				return this.APDetails;
			}
		}

		/// <summary>
		/// Exposes the A/P details through the base class's detail interface.
		/// </summary>
		public override IBaseDetails BaseDetails
		{
			get
			{
				return (IBaseDetails)this.Details;
			}
		}

		/// <summary>
		/// Created on first read, so setting it to null, as SetForCopy and SetForEdit do, makes the
		/// next read start from an empty receivable payable.
		/// </summary>
		public CoARAPReceivablePayable ReceivablePayable
		{
			get
			{
				if ( this._objReceivablePayable == null )
				{
					this._objReceivablePayable = new CoARAPReceivablePayable();
				}
				return this._objReceivablePayable;
			}
			set
			{
				this._objReceivablePayable = value;
			}
		}

		/// <summary>
		/// Module is trimmed here. Any value other than "A/P", including "P/O", routes callers to
		/// the P/O branch, and Save rejects values that are neither.
		/// </summary>
		public bool Type_AP
		{
			get
			{
				return this.Module.Trim() == "A/P";
			}
		}

		/// <summary>
		/// Read-only access through the private lazy property below, so callers always get an
		/// instance.
		/// </summary>
		public DG.DB.Utils.Core.CoGLAcctProtection AccountProtectionGLID
		{
			get
			{
				return this._objProtectionGLID;
			}
		}

		private DG.DB.Utils.Core.CoGLAcctProtection _objProtectionGLID
		{
			get
			{
				if ( this._m_objProtectionGLID == null )
				{
					this._m_objProtectionGLID = new DG.DB.Utils.Core.CoGLAcctProtection();
				}
				return this._m_objProtectionGLID;
			}
			set
			{
				this._m_objProtectionGLID = value;
			}
		}

		/// <summary>
		/// InitializeFields reads the registry, the branch cache and the server date, so a voucher
		/// can only be built while those are available.
		/// </summary>
		public CoAPVoucher()
		{
			this.InitializeFields();
		}

		/// <summary>
		/// Gets the tax codes of the header and the details as a comma separated list
		/// </summary>
		/// <returns>The distinct tax code IDs</returns>
		public string GetTaxCodeIDString()
		{
			// Header tax code first, then each detail's positive code not already listed. For
			// example, a header of 5 with details 5, 7 and 0 gives "5,7"; when no code is positive
			// the result is an empty string.
			List<int> oTaxCodeIDs = new List<int>();

			if ( this.TaxCodeID > 0 )
			{
				oTaxCodeIDs.Add(this.TaxCodeID);
			}

			for ( int i = 0 ; i < this.Details.Count ; i++ )
			{
				if ( this.Details[i].TaxCodeID > 0 && !oTaxCodeIDs.Contains(this.Details[i].TaxCodeID) )
				{
					oTaxCodeIDs.Add(this.Details[i].TaxCodeID);
				}
			}

			return String.Join<int>(",", oTaxCodeIDs);
		}

		/// <summary>
		/// Create a new instance of a CoAPVoucherDetail.
		/// </summary>
		/// <returns>A CoAPVoucherDetail object</returns>
		public CoAPVoucherDetail CreateAPVoucherDetail()
		{
			// Factory used by Load so that every A/P detail is created the same way.
			return ( new CoAPVoucherDetail() );
		}

		/// <summary>
		/// Create a new instance of a CoPOVoucherDetail.
		/// </summary>
		/// <returns>A CoPOVoucherDetail object</returns>
		public CoPOVoucherDetail CreatePOVoucherDetail()
		{
			// Factory used by Load and LoadDetails to create each P/O detail line.
			return ( new CoPOVoucherDetail() );
		}


		/// <summary>
		/// Reset the voucher number and voucher ID for a copy
		/// </summary>
		public void SetForCopy()
		{
			// Clears notes, the number, the invoice number, the receivable payable and the
			// apply-to link so the next Save creates an unrelated voucher; VoucherID stays, but
			// Save always takes a new one from the counter.
			this.NoteFlag = 0;
			this.NoteID = DG.DB.Utils.Basic.IDNull;
			this.VoucherNumber = "(Next)";
			this.InvoiceNumber = "";
			this.ReceivablePayableID = DG.DB.Utils.Basic.IDNull;
			this.ReceivablePayable = null;
			this.ApplyToID = DG.DB.Utils.Basic.IDNull;
		}

		/// <summary>
		/// Reset the voucher number and voucher ID for a edit
		/// </summary>
		public void SetForEdit()
		{
			// Like SetForCopy but keeps InvoiceNumber and ApplyToID, and recomputes the balance
			// sheet groups of the details from their branch and division.
			this.NoteFlag = 0;
			this.NoteID = DG.DB.Utils.Basic.IDNull;

			this.VoucherNumber = "(Next)";
			this.ReceivablePayableID = DG.DB.Utils.Basic.IDNull;
			this.ReceivablePayable = null;

			// The A/P branch recomputes one group per line; the P/O branch resets item data first
			// and recomputes groups only for non-stocked lines, since stocked lines carry theirs
			// on the cost rows.
			if ( this.Type_AP )
			{
				for ( int iPCount = 0 ; iPCount < this.APDetails.Count ; iPCount++ )
				{
					// Each A/P line's balance sheet group is looked up again from its branch and
					// division and overwrites the loaded value.
					CoAPVoucherDetail oAPD = this.APDetails[iPCount];

					// Set the correct intercompany account.
					oAPD.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( oAPD.BranchID, oAPD.DivisionID, "POVoucherDetail" );
					oAPD = null;
				}
			}
			else // p/o
			{
				// Need to make sure this is set when we came from a receipt as an edit, on a voucher.
				for ( int iPCount = 0 ; iPCount < this.PODetails.Count ; iPCount++ )
				{
					// We could have copied from a voucher and that voucher item might not be in the main branch department , so make sure its reset to the main branch department.
					this.PODetails[iPCount].ResetItemDataToProtectInventorySubsidiaryLedger( this.PODetails[iPCount].ItemInventoryCodeID, this.PODetails[iPCount].ItemExpenseCodeID );

					// This is a non-stocked item
					if ( !this.PODetails[iPCount].Stocked )
					{
						// Set the correct intercompany account.
						this.PODetails[iPCount].ReceiptBalanceSheetGroupID  = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( this.PODetails[iPCount].ReceiptBranchID , this.PODetails[iPCount].ReceiptDivisionID , "POVoucherDetail" );
						this.PODetails[iPCount].PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( this.PODetails[iPCount].PurchaseBranchID, this.PODetails[iPCount].PurchaseDivisionID, "POVoucherDetail" );
						// The adjustment side reuses the receipt side's group, as Void and
						// LoadDetails also do.
						this.PODetails[iPCount].AdjBalanceSheetGroupID = this.PODetails[iPCount].ReceiptBalanceSheetGroupID;
					}
				}
			}
		}

		/// <summary>
		/// Reset the default fields
		/// </summary>
		public void InitializeFields()
		{
			// Header defaults: the A/P account from the registry, the default branch and its A/P
			// branch, and the server date as both transaction and due date.
			this.NoteFlag = 0;
			this.NoteID = DG.DB.Utils.Basic.IDNull;
			this.GLID = DG.DB.Utils.Core.GetRegValueEZInt( DG.DB.Utils.Core.REG_SUBKEY_ENUM.JOURNAL_ENTRIES, "APGLID" );
			this.BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID;
			// GetBranch is called with the default branch just read, so that branch must be found
			// for construction to succeed.
			this.APBranchID = CoDBUtilities.cocn.GL.Branches.GetBranch( this.BranchID ).DefaultAPBranchID;
			this.DueDate = DG.DB.Utils.General.GetServerDate();
			this.TransDate = DG.DB.Utils.General.GetServerDate();
			this.VoucherNumber = "(Next)";
			this.InvoiceNumber = "";
		}


		/// <summary>
		/// Sets the TermDiscountDate form a termID. This is only usefull for certain editing purposes. Invoices cannot calculate the termordate since there
		/// is a disctinction between a copied invoice and an invoice being applied to
		/// </summary>
		/// <param name="bFromApplyTo">TRUE if this is invoked from an apply to</param>
		/// <param name="ID">VoucherID of the voucher that is being checked</param>
		public void SetTermDiscountValues(bool bFromApplyTo, int ID)
		{
			// Copies term values from the voucher whose ID is passed, not from this one; when
			// bFromApplyTo is true the current DueDate is kept. When no row is found nothing
			// changes.
			Results oRes = null;
			SQLString oSQL = null;

			oSQL = new SQLString();
			oSQL.Append("SELECT TermID,TermDiscountRate,TermDiscountDate,DueDate FROM APVouchers WHERE VoucherID = [@VoucherID]");
			oSQL.addInt("@VoucherID", ID);

			if ( Connection.ExecuteSQLStringWithRs( oSQL, out oRes ) )
			{
				this.TermID = oRes.NZFieldValueInt( "TermID" );
				this.TermDiscountRate = oRes.FieldValueDouble( "TermDiscountRate" );
				this.TermDiscountDate = oRes.NZFieldValueDateTime( "TermDiscountDate" );

				if ( bFromApplyTo == false )
				{
					this.DueDate = oRes.NZFieldValueDateTime("DueDate");
				}
			}

			Connection.CloseResults( oRes );
		}

		/// <summary>
		/// Loads a Voucher based on the ID passed in.
		/// </summary>
		/// <param name="lVoucherID">The VoucherID to load upon</param>
		/// <param name="bLoadForGUI">Whether or not the data is being loaded for the GUI.</param>
		public void Load(int lVoucherID, bool bLoadForGUI)
		{
			// Header first, then the detail set chosen by Module, then tax details and the
			// receivable payable; bLoadForGUI adds joins that fill display-only names and numbers.
			Results oRes = null;
			Results oResDetails = null;
			Results oResTax = null;
			Results oResCosts = null;
			SQLString oSQL = null;

			oSQL = new SQLString();
			// Self-join on VoidID: v1 is this voucher and v2 is any voucher whose VoidID points
			// back at it, which yields the IsVoided and IsVoiding flags.
			oSQL.Append("SELECT v1.*, IsVoided = CAST(CASE WHEN v1.VoidID is not null THEN 1 ELSE 0 END AS BIT), IsVoiding = CAST(CASE WHEN v2.VoidID IS NOT NULL THEN 1 ELSE 0 END AS BIT) FROM APVouchers v1 LEFT JOIN APVouchers v2 ON v2.VoidID = v1.VoucherID WHERE v1.VoucherID = [@VoucherID]");
			oSQL.addInt("@VoucherID", lVoucherID);

			// A missing voucher throws rather than leaving a half-filled object.
			if ( Connection.ExecuteSQLStringWithRs( oSQL, out oRes ) == false )
			{
				throw ( new ApplicationException("Voucher does not exist.") );
			}

			this.VoucherID = oRes.FieldValueInt("VoucherID");
			// Type and SubType are trimmed so the exact string comparisons in Save and Void match.
			this.VoucherType = oRes.FieldValueString("Type").Trim();
			this.SubType = oRes.FieldValueString("SubType").Trim();
			this.VoucherNumber = oRes.FieldValueString("VoucherNumber");
			this.Batch = oRes.FieldValueString("Batch");
			this.VendorID = oRes.FieldValueInt("VendorID");
			this.ApplyToID = oRes.NZFieldValueInt("ApplyToID");
			this.InvoiceNumber = oRes.FieldValueString("InvoiceNumber");
			this.TransDate = oRes.FieldValueDateTime("Date");
			this.DatePeriod = oRes.FieldValueInt("DatePeriod");
			this.Period = oRes.FieldValueInt("Period");
			this.Description = oRes.FieldValueString("Description");
			// Snapshot of the loaded value for SaveLimitedEdit's change check.
			_sOrigDescription = this.Description;
			this.PONumber = oRes.FieldValueString("PONumber");
			_sOrigPONumber = this.PONumber;
			this.TermID = oRes.NZFieldValueInt("TermID");
			this.TermDiscountRate = oRes.FieldValueDouble("TermDiscountRate");
			this.TermDiscountDate = oRes.NZFieldValueDateTime("TermDiscountDate");
			this.DueDate = oRes.FieldValueDateTime("DueDate");
			this.PurchaserID = oRes.NZFieldValueInt("PurchaserID");
			this.Remarks = oRes.FieldValueString("Remarks");
			_sOrigRemarks = this.Remarks;
			this.GLID = oRes.FieldValueInt("GLID");
			this.BranchID = oRes.NZFieldValueInt("BranchID");
			this.APBranchID = oRes.FieldValueInt("APBranchID");
			this.JobID = oRes.NZFieldValueInt("JobID");
			this.OnHoldCodeID = oRes.NZFieldValueInt("OnHoldCodeID");
			// Goes through the setter, so the stored type replaces the Module/VoucherType default
			// from here on.
			this.TransactionTypeID = oRes.FieldValueInt("TransactionTypeID");
			this.Source = oRes.FieldValueString("Source");
			// Module must be trimmed and set before Type_AP is read below.
			this.Module = oRes.FieldValueString("Module").Trim();
			this.Reference = oRes.FieldValueString("Reference");
			this.ReceivablePayableID = oRes.FieldValueID("ReceivablePayableID");
			this.Amount = oRes.FieldValueCurrency("Total");
			this.Due = oRes.FieldValueCurrency("Due");
			this.NoteID = oRes.NZFieldValueInt("NoteID");
			this.NoteFlag = oRes.FieldValueInt("NoteFlag");
			this.ReceivablePayableID = oRes.FieldValueID("ReceivablePayableID");
			this.IsVoided = oRes.FieldValueBool("IsVoided");
			this.IsVoiding = oRes.FieldValueBool("IsVoiding");
			this.Tax = oRes.FieldValueCurrency("Tax");
			this.TaxCodeID = oRes.NZFieldValueInt("TaxCodeID");
			this.TaxExemptCodeID = oRes.NZFieldValueInt("TaxExemptCodeID");
			this.Taxable = oRes.FieldValueBool("Taxable");
			this.CoverageFromDate = oRes.NZFieldValueDateTime("CoverageFromDate");
			this.CoverageToDate = oRes.NZFieldValueDateTime("CoverageToDate");
			this.DBFileHeaderID = oRes.FieldValueID("DBFileHeaderID");

			// The detail query and mapping differ completely between the two modules.
			if ( this.Type_AP )
			{
				oSQL = new SQLString();
				if ( bLoadForGUI )
				{
					// The GUI query joins accounts, departments, branches, divisions, groups,
					// contracts, equipment, items, invoices, customers, jobs, assets and leases to
					// fill display fields; only the account join is an inner join, so a line
					// without a matching account is not returned.
					oSQL.Append("SELECT " +
						"v.* " +
						", a.AccountName " +
						", a.AccountNumber " +
						", d.DeptName " +
						", d.DeptNumber " +
						", eq.EquipmentNumber " +
						", items.Item " +
						", c.CustomerNumber " +
						", c.CustomerName " +
						", j.JobNumber " +
						", co.ContractNumber " +
						", b.BranchNumber " +
						", b.BranchName " +
						", div.DivisionNumber " +
						", div.DivisionName " +
						", bsg.BalanceSheetGroupNumber " +
						", bsg.BalanceSheetGroupName " +
						", i.InvoiceNumber as [ApplyToInvoiceNumber] " +
						", [as].AssetNumber " +
						", cl.LeaseNumber + ' - ' + cd.SubLeaseNumber [SubLeaseNumber] " +
						"FROM APVoucherDetails v "
						+ "	INNER JOIN GLAccounts a ON a.AccountID = v.GLID"
						+ "    LEFT JOIN GLDepts d ON d.DeptID = v.DeptID"
						+ "    LEFT JOIN GLBranches AS b ON v.BranchID = b.BranchID "

						+ "    LEFT JOIN GLDivisions div ON div.DivisionID = v.DivisionID"
						+ "    LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = v.BalanceSheetGroupID"
						+ "    LEFT JOIN SCContracts AS co ON v.ContractID = co.ContractID "

						+ "    LEFT JOIN SCEquipments AS eq ON v.EquipmentID = eq.EquipmentID"
						+ "    LEFT JOIN ICItems AS items ON v.ItemID = items.ItemID"
						+ "    LEFT JOIN ARInvoices AS i ON v.ApplyToInvoiceID = i.InvoiceID"
						+ "    LEFT JOIN ARCustomers AS c ON c.CustomerID = v.CustomerID"
						+ "    LEFT JOIN ICJobs AS j ON j.JobID = v.JobID"
						+ "    LEFT JOIN SCContractDetails AS cd ON cd.ContractDetailID = v.ContractDetailID"
						+ "    LEFT JOIN SCContracts AS ct ON cd.ContractID = ct.ContractID "

						+ "    LEFT JOIN SCContractLeases cl ON cl.ContractLeaseID = ct.ContractLeaseID "
						+ "    LEFT JOIN GLAssets AS [as] ON v.AssetID = [as].AssetID ");
				}
				else
				{
					// The non-GUI path reads only the raw detail columns, which the mapping below
					// needs.
					oSQL.Append("SELECT * FROM APVoucherDetails v ");
				}
				// Ordering by DetailID keeps the in-memory order equal to the saved order, which
				// matters because Save renumbers lines as position plus one.
				oSQL.Append("WHERE v.VoucherID = [@VoucherID] " +
					"ORDER BY v.DetailID");
				oSQL.addInt("@VoucherID", lVoucherID);

				if ( Connection.ExecuteSQLStringWithRs( oSQL, out oResDetails ) )
				{
					while ( oResDetails.HasMoreRecords() )
					{
						CoAPVoucherDetail oAPD = this.CreateAPVoucherDetail();

						oAPD.Description = oResDetails.FieldValueString("Description");
						oAPD.GLID = oResDetails.FieldValueInt("GLID");
						oAPD.DeptID = oResDetails.NZFieldValueInt("DeptID");
						oAPD.BranchID = oResDetails.NZFieldValueInt("BranchID");
						oAPD.DivisionID = oResDetails.NZFieldValueInt("DivisionID");
						oAPD.BalanceSheetGroupID = oResDetails.NZFieldValueInt("BalanceSheetGroupID");
						oAPD.Amount = oResDetails.FieldValueCurrency("Amount");
						oAPD.AssetID = oResDetails.NZFieldValueInt("AssetID");
						oAPD.CustomerID = oResDetails.NZFieldValueInt("CustomerID");
						oAPD.ContractID = oResDetails.NZFieldValueInt("ContractID");
						oAPD.EquipmentID = oResDetails.NZFieldValueInt("EquipmentID");
						oAPD.ItemID = oResDetails.NZFieldValueInt("itemID");
						oAPD.ContractDetailID = oResDetails.NZFieldValueInt("ContractDetailID");
						oAPD.ContractDetailLinkFlag = oResDetails.NZFieldValueInt("ContractDetailLinkFlag");
						oAPD.CoverageFromDate = oResDetails.NZFieldValueDateTime("CoverageFromDate");
						oAPD.CoverageToDate = oResDetails.NZFieldValueDateTime("CoverageToDate");
						oAPD.ApplyToInvoiceID = oResDetails.NZFieldValueInt("ApplyToInvoiceID");
						oAPD.JobID = oResDetails.NZFieldValueInt("JobID");
						oAPD.ExcludeFromTermsDisc = oResDetails.FieldValueBool("ExcludeFromTermsDisc");
						oAPD.TaxCodeID = oResDetails.NZFieldValueInt("TaxCodeID");
						oAPD.TaxExemptCodeID = oResDetails.NZFieldValueInt("TaxExemptCodeID");
						oAPD.Taxable = oResDetails.FieldValueBool("Taxable");
						oAPD.TaxFlagID = oResDetails.NZFieldValueInt("TaxFlagID");
						oAPD.TaxFlag = oResDetails.NZFieldValueInt("TaxFlag");
						oAPD.TaxUtilityTaxAuthorityID = oResDetails.NZFieldValueInt("TaxUtilityTaxAuthorityID");

						// These columns exist only in the GUI query, so they are read only in that
						// mode.
						if ( bLoadForGUI )
						{
							oAPD.AcctName = oResDetails.FieldValueString("AccountName");
							oAPD.AcctNumber = oResDetails.FieldValueString("AccountNumber");
							oAPD.DeptName = oResDetails.NZFieldValueString("DeptName");
							oAPD.DeptNumber = oResDetails.NZFieldValueString("DeptNumber");
							oAPD.EquipmentNumber = oResDetails.NZFieldValueString("EquipmentNumber");
							oAPD.Item = oResDetails.NZFieldValueString("Item");
							oAPD.SubLeaseNumber = oResDetails.NZFieldValueString("SubLeaseNumber");
							oAPD.CustomerNumber = oResDetails.NZFieldValueString("CustomerNumber");
							oAPD.CustomerName = oResDetails.NZFieldValueString("CustomerName");
							oAPD.ContractNumber = oResDetails.NZFieldValueString("ContractNumber");
							oAPD.BranchNumber = oResDetails.NZFieldValueString("BranchNumber");
							oAPD.BranchName = oResDetails.NZFieldValueString("BranchName");
							oAPD.DivisionNumber = oResDetails.NZFieldValueString("DivisionNumber");
							oAPD.DivisionName = oResDetails.NZFieldValueString("DivisionName");
							oAPD.BalanceSheetGroupNumber = oResDetails.NZFieldValueString("BalanceSheetGroupNumber");
							oAPD.BalanceSheetGroupName = oResDetails.NZFieldValueString("BalanceSheetGroupName");
							oAPD.AssetNumber = oResDetails.NZFieldValueString("AssetNumber");
							oAPD.ApplyToInvoiceNumber = oResDetails.NZFieldValueString("ApplyToInvoiceNumber");
							oAPD.JobNumber = oResDetails.NZFieldValueString("JobNumber");
						}

						// For "STP" vouchers each detail needs two more queries, keyed by voucher
						// and by this row's DetailID, for its AR and AP tax utility rows.
						if ( this.SubType == "STP" )
						{

							#region [ APVoucherARTaxDetails ]

							oSQL = new SQLString();

							// Rows read here go into the detail's AR tax utility list, and Save
							// writes them back unchanged except for rounding.
							oSQL.Append("SELECT * FROM APVoucherARTaxDetails WHERE VoucherID = [@VoucherID] AND DetailID = [@DetailID]");
							oSQL.addID("@VoucherID", lVoucherID);
							oSQL.addID("@DetailID", oResDetails.NZFieldValueInt("DetailID"));

							if ( Connection.ExecuteSQLStringWithRs( oSQL, out oResTax ) )
							{
								while ( oResTax.HasMoreRecords() )
								{
									CoAPVoucherARTaxDetail oDetail = new CoAPVoucherARTaxDetail();

									oDetail.Amount = oResTax.FieldValueCurrency( "Amount" );
									oDetail.ApplicationReceivablePayableDistID = oResTax.FieldValueInt( "ApplicationReceivablePayableDistID" );
									oDetail.DistApplicationAmount = oResTax.FieldValueCurrency( "DistApplicationAmount" );
									oDetail.DistTaxedAmount = oResTax.FieldValueCurrency( "DistTaxedAmount" );
									oDetail.DistNonTaxedAmount = oResTax.FieldValueCurrency( "DistNonTaxedAmount" );
									oDetail.InvoiceTaxDetailID = oResTax.FieldValueForceInt( "InvoiceTaxDetailID" );

									oAPD.TaxUtilityTaxDetailsAR.Add( oDetail );
									oDetail = null;

									oResTax.MoveNext();
								}
							}
							Connection.CloseResults( oResTax );

							#endregion

							#region [ APVoucherAPTaxDetails ]

							// The same SQLString is reset and reused for the AP tax utility rows
							// of the same detail.
							oSQL.Reset();

							oSQL.Append("SELECT * FROM APVoucherAPTaxDetails WHERE VoucherID = [@VoucherID] AND DetailID = [@DetailID]");
							oSQL.addID("@VoucherID", lVoucherID);
							oSQL.addID("@DetailID", oResDetails.NZFieldValueInt("DetailID"));

							if ( Connection.ExecuteSQLStringWithRs( oSQL, out oResTax ) )
							{
								while ( oResTax.HasMoreRecords() )
								{
									CoAPVoucherAPTaxDetail oDetail = new CoAPVoucherAPTaxDetail();

									oDetail.Amount = oResTax.FieldValueCurrency( "Amount" );
									oDetail.ApplicationReceivablePayableDistID = oResTax.FieldValueInt( "ApplicationReceivablePayableDistID" );
									oDetail.DistApplicationAmount = oResTax.FieldValueCurrency( "DistApplicationAmount" );
									oDetail.DistTaxedAmount = oResTax.FieldValueCurrency( "DistTaxedAmount" );
									oDetail.DistNonTaxedAmount = oResTax.FieldValueCurrency( "DistNonTaxedAmount" );
									oDetail.VoucherTaxDetailID = oResTax.FieldValueForceInt( "VoucherTaxDetailID" );

									oAPD.TaxUtilityTaxDetailsAP.Add( oDetail );
									oDetail = null;

									oResTax.MoveNext();
								}
							}
							Connection.CloseResults( oResTax );

							#endregion

						}

						// The detail is added only after its tax utility rows, so the list never
						// holds a partly filled line.
						this.APDetails.Add( oAPD );
						oAPD = null;
						oResDetails.MoveNext();
					}
				}

				//Tax Details
				this.LoadTaxDetails( lVoucherID, 1 );

				// The detail results are closed only after LoadTaxDetails, which opens its own
				// result set.
				Connection.CloseResults( oResDetails );
			}
			else
			{
				// P/O branch: detail lines joined to the item, plus the receipt line to get the PO
				// detail ID that kit linking needs.
				oSQL = new SQLString();

				if ( bLoadForGUI )
				{
					// The GUI query adds the receipt number, the vendor's manufacturer number, the
					// PO number and line, and the received quantity.
					oSQL.Append(" SELECT d.*" +
						", r.ReceiptNumber" +
						",	i.Item" +
						",	i.Description [ItemDesc]" +
						",	i.Serialized" +
						",	i.InventoryCodeID" +
						",	i.ExpenseCodeID" +
						",	mfg.MfgNumber [VendorMfgNumber]" +
						",	po.POID" +
						",	po.PONumber" +
						",	ISNULL(pod.LineNumber, '') [LineNumber] " +
						",	prd.Quantity [ReceiptQuantity]" +
						",	prd.PODetailID [PODetailID] " +
						" FROM POVoucherDetails d " +
						"   LEFT JOIN POReceipts r ON d.ReceiptID = r.ReceiptID " +
						"   LEFT JOIN ICItems i ON d.ItemID=i.ItemID " +
						"   LEFT JOIN ICItemVendors mfg ON i.ItemID = mfg.ItemID AND mfg.VendorID = [@VendorID] " +
						"   LEFT JOIN POReceiptDetails prd ON prd.ReceiptID = d.ReceiptID AND prd.DetailID = d.ReceiptDetailID " +
						"   LEFT JOIN POOrderDetails pod ON pod.POID = prd.POID AND pod.DetailID = prd.PODetailID " +
						"   LEFT JOIN POOrders po ON po.POID = pod.POID ");
					// VendorID was read from the header above; it restricts the manufacturer
					// number to this vendor.
					oSQL.addID("@VendorID", this.VendorID);
				}
				else
				{
					// The non-GUI query still joins the item and receipt line, because kit linking
					// and inventory resets need those columns.
					oSQL.Append(" SELECT d.*" +
						",	i.Item" +
						",	i.Description [ItemDesc]" +
						",	i.Serialized" +
						",	i.InventoryCodeID" +
						",	i.ExpenseCodeID" +
						",	prd.PODetailID [PODetailID] " +
						" FROM POVoucherDetails d " +
						"   LEFT JOIN ICItems i ON d.ItemID=i.ItemID " +
						"   LEFT JOIN POReceiptDetails prd ON prd.ReceiptID = d.ReceiptID AND prd.DetailID = d.ReceiptDetailID ");
				}

				oSQL.Append(" WHERE d.VoucherID = [@VoucherID] " +
					" ORDER BY d.DetailID");
				oSQL.addInt("@VoucherID", lVoucherID);

				if ( Connection.ExecuteSQLStringWithRs( oSQL, out oResDetails ) )
				{
					while ( oResDetails.HasMoreRecords() )
					{
						CoPOVoucherDetail oPOD = this.CreatePOVoucherDetail();

						// DetailID is kept here because the cost query below is keyed by it.
						oPOD.DetailID = oResDetails.FieldValueInt("DetailID");
						oPOD.ReceiptID = oResDetails.NZFieldValueInt("ReceiptID");
						oPOD.ReceiptDetailID = oResDetails.NZFieldValueInt("ReceiptDetailID");
						oPOD.ItemID = oResDetails.NZFieldValueInt("ItemID");
						oPOD.SerialNumber = oResDetails.FieldValueString("SerialNumber");
						oPOD.Description = oResDetails.FieldValueString("Description");
						oPOD.Quantity = oResDetails.FieldValueDouble("Quantity");
						// OrigQty records the loaded quantity, separate from Quantity, which later
						// edits or Void change.
						oPOD.OrigQty = oResDetails.FieldValueDouble("Quantity");
						oPOD.UM = oResDetails.FieldValueString("UM");
						oPOD.ConvFactor = oResDetails.FieldValueDouble("ConvFactor");
						oPOD.Price = oResDetails.FieldValueCurrency("Price");
						oPOD.Discount = oResDetails.FieldValueDouble("Discount");
						oPOD.Freight = oResDetails.FieldValueCurrency("Freight");
						oPOD.Amount = oResDetails.FieldValueCurrency("Amount");
						oPOD.Stocked = oResDetails.FieldValueBool("Stocked");
						oPOD.PurchaseGLID = oResDetails.FieldValueInt("PurchaseGLID");
						oPOD.PurchaseDeptID = oResDetails.NZFieldValueInt("PurchaseDeptID");
						oPOD.AdjGLID = oResDetails.NZFieldValueInt("AdjGLID");
						oPOD.AdjDeptID = oResDetails.NZFieldValueInt("AdjDeptID");
						oPOD.ReceiptGLID = oResDetails.NZFieldValueInt("ReceiptGLID");
						oPOD.ReceiptDeptID = oResDetails.NZFieldValueInt("ReceiptDeptID");
						oPOD.ReceiptBranchID = oResDetails.NZFieldValueInt("ReceiptBranchID");
						oPOD.ReceiptDivisionID = oResDetails.NZFieldValueInt("ReceiptDivisionID");
						oPOD.PurchaseBranchID = oResDetails.NZFieldValueInt("PurchaseBranchID");
						oPOD.PurchaseDivisionID = oResDetails.NZFieldValueInt("PurchaseDivisionID");
						oPOD.AdjBranchID = oResDetails.NZFieldValueInt("AdjBranchID");
						oPOD.AdjDivisionID = oResDetails.NZFieldValueInt("AdjDivisionID");
						oPOD.Received = oResDetails.FieldValueDouble("Received");
						oPOD.Amount = oResDetails.FieldValueCurrency("Amount");
						oPOD.UpdateVendorCost = oResDetails.FieldValueBool("UpdateVendorCost");
						oPOD.ExcludeFreightFromTermsDisc = oResDetails.FieldValueBool("ExcludeFreightFromTermsDisc");
						oPOD.ExcludeItemFromTermsDisc = oResDetails.FieldValueBool("ExcludeItemFromTermsDisc");
						oPOD.Item = oResDetails.NZFieldValueString("Item");
						oPOD.ItemDesc = oResDetails.NZFieldValueString("ItemDesc");
						oPOD.Serialized = oResDetails.FieldValueBool("Serialized");
						oPOD.ItemInventoryCodeID = oResDetails.NZFieldValueInt("InventoryCodeID");
						oPOD.ItemExpenseCodeID = oResDetails.NZFieldValueInt("ExpenseCodeID");
						oPOD.ParentKitID = oResDetails.NZFieldValueInt("ParentKitID");
						oPOD.DisplayPrice = oResDetails.FieldValueCurrency("DisplayPrice");
						oPOD.KitComponentQuantity = oResDetails.NZFieldValueDouble("KitComponentQuantity");
						oPOD.KitComponentWeighting = oResDetails.NZFieldValueDouble("KitComponentWeighting");
						oPOD.TrackKitDiscount = oResDetails.FieldValueBool("TrackKitDiscount");

						// PODetailID links the line to its order line; the kit pairing below
						// matches ParentKitID against it, not against DetailID.
						oPOD.PODetailID = oResDetails.NZFieldValueInt("PODetailID");

						// PO and receipt display values exist only in the GUI query.
						if ( bLoadForGUI )
						{
							oPOD.LineNumber = oResDetails.NZFieldValueString("LineNumber");
							oPOD.ItemMfgNumber = oResDetails.NZFieldValueString("VendorMfgNumber");
							oPOD.ReceiptNumber = oResDetails.NZFieldValueString("ReceiptNumber");
							oPOD.POID = oResDetails.NZFieldValueInt("POID");
							oPOD.PONumber = oResDetails.NZFieldValueString("PONumber");
							oPOD.OrigReceiptQty = oResDetails.NZFieldValueDouble("ReceiptQuantity");
						}

						oPOD.TaxCodeID = oResDetails.NZFieldValueInt("TaxCodeID");
						oPOD.TaxExemptCodeID = oResDetails.NZFieldValueInt("TaxExemptCodeID");
						oPOD.Taxable = oResDetails.FieldValueBool("Taxable");
						oPOD.TaxFlagID = oResDetails.NZFieldValueInt("TaxFlagID");
						oPOD.TaxFlag = oResDetails.NZFieldValueInt("TaxFlag");
						// Fresh cost collections: Costs is edited and saved, while CostsOrig keeps
						// copies of the loaded rows.
						oPOD.Costs = new CoPOVoucherDetailCosts();
						oPOD.CostsOrig = new CoPOVoucherDetailCosts();

						// Get the Receipt Details - Need distinct values
						oSQL = new SQLString();
						// The warehouse join adds the warehouse's branch, which replaces the
						// adjustment branch below.
						oSQL.Append("SELECT rdc.*, w.BranchID [WarehouseBranchID] ");
						oSQL.Append("FROM POVoucherDetailCosts rdc ");
						oSQL.Append("   INNER JOIN ICWarehouses w ON w.WarehouseID = rdc.WarehouseID ");
						oSQL.Append("WHERE rdc.VoucherID = [@VoucherID] AND rdc.DetailID = [@DetailID] ");
						oSQL.Append("ORDER BY rdc.DetailID");
						oSQL.addInt("@VoucherID", lVoucherID);
						oSQL.addInt("@DetailID", oPOD.DetailID);

						// The nested execute is used because the detail result set is still open
						// while costs are read.
						if ( Connection.ExecuteNestedSQLStringWithRs( oSQL, out oResCosts ) )
						{
							while ( oResCosts.HasMoreRecords() )
							{
								CoPOVoucherDetailCost oPODC = new CoPOVoucherDetailCost();

								oPODC.DetailID = oPOD.DetailID;
								oPODC.ReceiptDetailCostID = oResCosts.FieldValueInt("ReceiptDetailCostID");
								oPODC.ItemID = oPOD.ItemID;
								oPODC.SerialNumber = oPOD.SerialNumber;
								oPODC.WarehouseID = oResCosts.FieldValueInt("WarehouseID");
								oPODC.BinID = oResCosts.FieldValueInt("BinID");
								oPODC.StockTypeID = oResCosts.FieldValueInt("StockTypeID");
								oPODC.ReceiptBranchID = oResCosts.FieldValueInt("ReceiptBranchID");
								oPODC.ReceiptDivisionID = oResCosts.FieldValueInt("ReceiptDivisionID");
								oPODC.PurchaseBranchID = oResCosts.FieldValueInt("PurchaseBranchID");
								oPODC.PurchaseDivisionID = oResCosts.FieldValueInt("PurchaseDivisionID");
								oPODC.AdjBranchID = oResCosts.FieldValueInt("AdjBranchID");
								oPODC.AdjDivisionID = oResCosts.FieldValueInt("AdjDivisionID");
								// The adjustment branch and division read just above are replaced:
								// the branch by the warehouse's branch and the division by the
								// main division.
								oPODC.AdjBranchID = oResCosts.FieldValueInt("WarehouseBranchID");
								oPODC.WarehouseBranchID = oResCosts.FieldValueInt("WarehouseBranchID");
								oPODC.AdjDivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
								oPODC.Quantity = oResCosts.FieldValueDouble("Quantity");
								oPODC.ReceiptAmount = oResCosts.FieldValueCurrency("ReceiptAmount");
								oPODC.Amount = oResCosts.FieldValueCurrency("Amount");

								// Each cost row is also copied into CostsOrig so the two lists do
								// not share objects.
								oPOD.Costs.Add(oPODC);

								// Clone it to get the original
								oPOD.CostsOrig.Add(oPODC.CopyOf());

								oPODC = null;
								oResCosts.MoveNext();
							}
						}
						Connection.CloseResults(oResCosts);

						this.PODetails.Add(oPOD);
						oPOD = null;
						oResDetails.MoveNext();
					}

					// After all lines are read, each kit line collects the lines whose ParentKitID
					// equals its PODetailID, and each component gets its KitParent. The pass
					// compares every pair of lines.
					for ( int iPOCount = 0 ; iPOCount < this.PODetails.Count ; iPOCount++ )
					{
						if ( this.PODetails[iPOCount].IsItemAKit )
						{
							for ( int iCompCount = 0 ; iCompCount < this.PODetails.Count ; iCompCount++ )
							{
								if ( this.PODetails[iCompCount].ParentKitID == this.PODetails[iPOCount].PODetailID )
								{
									this.PODetails[iCompCount].KitParent = this.PODetails[iPOCount];
									this.PODetails[iPOCount].KitComponents.Add(this.PODetails[iCompCount]);
								}
							}
						}
					}

					//Tax Details
					this.LoadTaxDetails(lVoucherID, 1);
				}
				// The receivable payable is loaded last from the ReceivablePayableID read from the
				// header; LoadTaxDetails in this branch runs only when the detail query returned
				// rows.
				Connection.CloseResults(oResDetails);
			}
			Connection.CloseResults(oRes);

			// Load the Receivable payables
			this.ReceivablePayable.Load(this.ReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher);
		}

		/// <summary>
		/// Loads a Voucher based on the ID passed in.
		/// </summary>
		/// <param name="lVoucherID">The VoucherID to load upon</param>
		public void Load(int lVoucherID)
		{
			// Non-GUI load, used by Void and other callers that need only the raw values.
			Load(lVoucherID, false);
		}

		/// <summary>
		/// Load the Tax Details of a voucher from the database
		/// </summary>
		/// <param name="lVoucherID">Voucher whose tax distributions are loaded</param>
		/// <param name="lSign">Sign applied to the amounts</param>
		public void LoadTaxDetails(int lVoucherID, int lSign = 1)
		{
			// Tax rows are folded into tax details, each holding one distribution per row; lSign
			// lets callers flip all amounts while reading.
			CoShTaxDetail oTaxDetail = null;
			Results oRes = null;
			SQLString oSQL = new SQLString();

			// Replaces any tax details already held, so the result reflects only the stored rows.
			this.TaxDetails = new CoShTaxDetails();

			oSQL.Append("SELECT ap.*, TaxAuthorityDescription = ta.description, TaxFlagCode = tf.TaxFlag from APVoucherTaxDetails ap LEFT OUTER JOIN ShTaxAuthorities ta ON ta.taxauthorityid = ap.taxauthorityid LEFT OUTER JOIN ShTaxFlags tf ON tf.TaxFlagID = ap.TaxFlagID WHERE ap.VoucherID = [@VoucherID]");
			oSQL.addInt("@VoucherID", lVoucherID);

			// The return value is not checked; the loop relies on the result set to report no
			// records.
			Connection.ExecuteSQLStringWithRs(oSQL, out oRes);

			string sKey = String.Empty;
			string sLastKey = String.Empty;

			// Each row's key is built from its authority, flag, codes, type and taxable fields.
			// Consecutive rows with the same key become distributions of one tax detail.
			while ( oRes.HasMoreRecords() )
			{
				// Build the key of the row so distributions are grouped under one tax detail
				CoShTaxDetail oKeyDetail = new CoShTaxDetail();

				oKeyDetail.TaxAuthorityID = oRes.FieldValueInt("TaxAuthorityID");
				oKeyDetail.TaxAuthorityDescription = oRes.FieldValueString("TaxAuthorityDescription");
				oKeyDetail.TaxFlagCode = oRes.FieldValueString("TaxFlagCode");
				oKeyDetail.TaxCodeID = oRes.FieldValueInt("TaxCodeID");
				oKeyDetail.TaxExemptCodeID = oRes.NZFieldValueInt("TaxExemptCodeID");
				oKeyDetail.TaxFlags = oRes.FieldValueInt("TaxFlags");
				oKeyDetail.TaxFlagID = oRes.NZFieldValueInt("TaxFlagID");
				oKeyDetail.DetailType = oRes.FieldValueInt("DetailType");
				oKeyDetail.Taxable = oRes.FieldValueBool("Taxable");

				// A throwaway detail holding only the key fields produces the grouping key.
				sKey = oKeyDetail.GetKey;
				oKeyDetail = null;

				// A new key closes the current group under the previous key and starts a new tax
				// detail whose header values come from this first row.
				if ( sKey != sLastKey )
				{
					if ( oTaxDetail != null )
					{
						this.TaxDetails.Add(oTaxDetail, sLastKey);
					}

					oTaxDetail = new CoShTaxDetail();
					oTaxDetail.VatInputLiabilityGLID = oRes.FieldValueInt("GLID");
					oTaxDetail.Rate = oRes.FieldValueDouble("Rate");
					oTaxDetail.TaxAuthorityID = oRes.FieldValueInt("TaxAuthorityID");
					oTaxDetail.TaxAuthorityDescription = oRes.FieldValueString("TaxAuthorityDescription");
					oTaxDetail.TaxFlagCode = oRes.FieldValueString("TaxFlagCode");
					oTaxDetail.TaxCodeID = oRes.FieldValueInt("TaxCodeID");
					oTaxDetail.TaxExemptCodeID = oRes.NZFieldValueInt("TaxExemptCodeID");
					oTaxDetail.TaxFlags = oRes.FieldValueInt("TaxFlags");
					oTaxDetail.TaxFlagID = oRes.NZFieldValueInt("TaxFlagID");
					oTaxDetail.InvoiceExceptionID = oRes.NZFieldValueInt("InvoiceExceptionID");
					oTaxDetail.ItemUnitExceptionID = oRes.NZFieldValueInt("ItemUnitExceptionID");
					oTaxDetail.TaxFlagExceptionID = oRes.NZFieldValueInt("TaxFlagExceptionID");
					// The sign is applied through double. For example, 12.50 with lSign -1 becomes
					// -12.50, and with the default lSign of 1 the value is unchanged.
					oTaxDetail.Amount = (currency)( (double)oRes.FieldValueCurrency("Amount") * lSign );
					oTaxDetail.Taxed = (currency)( (double)oRes.FieldValueCurrency("Taxed") * lSign );
					oTaxDetail.NonTaxed = (currency)( (double)oRes.FieldValueCurrency("NonTaxed") * lSign );
					oTaxDetail.DetailType = oRes.FieldValueInt("DetailType");
					oTaxDetail.Taxable = oRes.FieldValueBool("Taxable");
				}

				// Every row, including the one that opened a group, becomes a distribution
				// carrying its own branch, division, group and amounts.
				CoShTaxDetail oDist = new CoShTaxDetail();

				oDist.BranchID = oRes.FieldValueInt("BranchID");
				oDist.DivisionID = oRes.FieldValueInt("DivisionID");
				oDist.BalanceSheetGroupID = oRes.FieldValueInt("BalanceSheetGroupID");
				oDist.Amount = (currency)( (double)oRes.FieldValueCurrency("Amount") * lSign );
				oDist.Taxed = (currency)( (double)oRes.FieldValueCurrency("Taxed") * lSign );
				oDist.NonTaxed = (currency)( (double)oRes.FieldValueCurrency("NonTaxed") * lSign );
				oDist.DetailType = oRes.FieldValueInt("DetailType");
				oDist.Taxable = oRes.FieldValueBool("Taxable");

				oTaxDetail.Distributions.Add(oDist);
				oDist = null;

				// The key is remembered so the next row can tell whether it continues this group.
				sLastKey = sKey;
				oRes.MoveNext();
			}

			// The last group has not been added by the loop, so it is added here once rows have
			// been read.
			if ( sLastKey != "" && sKey != "" )
			{
				this.TaxDetails.Add(oTaxDetail, sKey);
			}

			Connection.CloseResults(oRes);
		}


		/// <summary>
		/// Save the Tax Details to the database
		/// </summary>
		/// <param name="lVoucherID">Voucher that will be used to save the tax distributions</param>
		public void SaveTaxDetails(int lVoucherID)
		{
			// Inserts one APVoucherTaxDetails row per distribution; header fields such as rate and
			// GL account repeat on every row of the same tax detail.
			SQLStatement oSt = new SQLStatement();

			//Tax
			int iDetailCount = 0;

			// Without tax details nothing is written.
			if ( TaxDetails != null )
			{

				// Tax details with SaveMe false are skipped entirely.
				for ( int iTaxCount = 0 ; iTaxCount < TaxDetails.Count ; iTaxCount++ )
				{
					//Only do the save if allowed
					if ( TaxDetails[iTaxCount].SaveMe )
					{

						//Save the data, but check for errors. This is a unique situation where some distributions might have been deleted,
						//and that would cause a null object reference exception. This prevents this from happening.
						if ( TaxDetails[iTaxCount].Distributions.Count > 0 )
						{
							for ( int iDistCount = 0 ; iDistCount < TaxDetails[iTaxCount].Distributions.Count ; iDistCount++ )
							{
								// DetailID counts across all tax details rather than restarting
								// for each. For example, details with 2 and 3 distributions give
								// DetailIDs 1 to 5.
								iDetailCount++;

								// Reset reuses one statement for each insert, so no column from
								// the previous row carries over.
								oSt.Reset("APVoucherTaxDetails");
								oSt.addInt("VoucherId", lVoucherID);
								oSt.addInt("DetailID", iDetailCount);
								oSt.addInt("TaxAuthorityID", TaxDetails[iTaxCount].TaxAuthorityID);
								oSt.addDouble("Rate", TaxDetails[iTaxCount].Rate);
								oSt.addInt("TaxFlags", TaxDetails[iTaxCount].TaxFlags);
								oSt.addZNInt("TaxFlagID", TaxDetails[iTaxCount].TaxFlagID);
								oSt.addInt("TaxCodeID", TaxDetails[iTaxCount].TaxCodeID);
								oSt.addZNInt("TaxExemptCodeID", TaxDetails[iTaxCount].TaxExemptCodeID);
								oSt.addZNInt("InvoiceExceptionID", TaxDetails[iTaxCount].InvoiceExceptionID);
								oSt.addZNInt("ItemUnitExceptionID", TaxDetails[iTaxCount].ItemUnitExceptionID);
								oSt.addZNInt("TaxFlagExceptionID", TaxDetails[iTaxCount].TaxFlagExceptionID);
								oSt.addZNInt("BranchID", TaxDetails[iTaxCount].Distributions.get_Item(iDistCount).BranchID);
								oSt.addZNInt("DivisionID", TaxDetails[iTaxCount].Distributions.get_Item(iDistCount).DivisionID);
								oSt.addInt("BalanceSheetGroupID", TaxDetails[iTaxCount].Distributions.get_Item(iDistCount).BalanceSheetGroupID);
								oSt.addCurrency("Taxed", TaxDetails[iTaxCount].Distributions.get_Item(iDistCount).Taxed);
								oSt.addCurrency("NonTaxed", TaxDetails[iTaxCount].Distributions.get_Item(iDistCount).NonTaxed);
								oSt.addInt("DetailType", TaxDetails[iTaxCount].Distributions.get_Item(iDistCount).DetailType);
								oSt.addCurrency("Amount", TaxDetails[iTaxCount].Distributions.get_Item(iDistCount).Amount);
								oSt.addInt("GLID", TaxDetails[iTaxCount].VatInputLiabilityGLID);
								oSt.addBool("Taxable", TaxDetails[iTaxCount].Taxable);
								oSt.addString("UpdatorID", Common.AppUserName);
								oSt.addString("CreatorID", Common.AppUserName);

								Connection.ExecuteStatement(oSt, SQLStatement.StatementType.INSERT, false);
							}
						}
						else
						{
							// A tax detail marked for saving with no distributions stops the save;
							// inside Save this exception rolls the whole voucher back.
							throw ( new ApplicationException("Tax detail distributions are not present") );
						}

					}

				}

			}

		}

		/// <summary>
		/// Builds the receivable payable distributions from the voucher details and the tax
		/// </summary>
		/// <param name="oInvoiceBase">The voucher whose details are distributed</param>
		public void PopulateReceivablePayableDistributions(CoAPVoucher oInvoiceBase)
		{
			// Builds receivable payable distributions keyed by balance sheet group, branch and
			// division, with signs flipped so payables are negative. Details come from
			// oInvoiceBase; results go into this object's receivable payable, and Save passes
			// this.
			currency cTotal = 0;
			currency cAmount = 0;
			currency cTax = 0;
			int iDistIndex = DG.Utils.Consts.INDEX_INVALID;

			// While voiding, the distributions already prepared on the loaded receivable payable
			// are kept and no totals are recomputed.
			if ( this.IsVoid )
			{
				return;
			}

			if ( this.Type_AP )
			{
				// A/P lines: each line adds to the distribution matching its group, branch and
				// division.
				for ( int i = 0 ; i < oInvoiceBase.APDetails.Count ; i++ )
				{
					CoAPVoucherDetail oAPD = oInvoiceBase.APDetails[i];

					iDistIndex = DG.Utils.Consts.INDEX_INVALID;

					// Linear search; the first match on all three keys wins.
					for ( int j = 0 ; j < this.ReceivablePayable.Distributions.Count ; j++ )
					{
						if ( this.ReceivablePayable.Distributions.get_Item(j).BalanceSheetGroupID == oAPD.BalanceSheetGroupID &&
							this.ReceivablePayable.Distributions.get_Item(j).BranchID == oAPD.BranchID &&
							this.ReceivablePayable.Distributions.get_Item(j).DivisionID == oAPD.DivisionID )
						{
							iDistIndex = j;
							break;
						}
					}

					// No match: a new distribution with GLTypeID 1 and the header GL account is
					// appended, and its index is the count before the add.
					if ( iDistIndex == DG.Utils.Consts.INDEX_INVALID )
					{
						CoARAPReceivablePayableDist oNewDist = new CoARAPReceivablePayableDist();

						oNewDist.BalanceSheetGroupID = oAPD.BalanceSheetGroupID;
						oNewDist.DivisionID = oAPD.DivisionID;
						oNewDist.BranchID = oAPD.BranchID;
						oNewDist.GLTypeID = 1;
						oNewDist.GLID = this.GLID;

						iDistIndex = this._objReceivablePayable.Distributions.Count;
						this._objReceivablePayable.Distributions.Add(oNewDist);
					}

					// Amounts add onto what the distribution already holds; PostCorrecting clears
					// the distributions before calling Save.
					cAmount = oAPD.Amount;

					CoARAPReceivablePayableDist oDist = this.ReceivablePayable.Distributions.get_Item(iDistIndex);

					// For example, lines of 100 and 50 with the same keys give one distribution of
					// Amount -150 and OpenAmount -150, and a cTotal of 150.
					oDist.Amount += -cAmount;
					oDist.OpenAmount += -cAmount;

					// Excluded lines still count in Amount and OpenAmount but not in the term
					// discount base.
					if ( !oAPD.ExcludeFromTermsDisc )
					{
						oDist.TermDiscountBaseAmount += -cAmount;
					}

					cTotal += cAmount;
				}
			}
			else
			{
				// P/O lines: stocked lines distribute per cost row, non-stocked lines per detail,
				// both keyed by the receipt side.
				for ( int i = 0 ; i < oInvoiceBase.PODetails.Count ; i++ )
				{
					CoPOVoucherDetail oPOD = oInvoiceBase.PODetails[i];

					iDistIndex = DG.Utils.Consts.INDEX_INVALID;

					if ( oPOD.Stocked )
					{
						// Spread the freight over the costs, the last one takes the remainder
						if ( oPOD.Freight != 0 )
						{
							// Freight is spread over the cost rows in proportion to each row's
							// Amount over the line Amount, rounded; the last row takes what is
							// left, so the parts add up exactly.
							currency cFreightLeft = oPOD.Freight;

							for ( int k = 0 ; k < oPOD.Costs.Count ; k++ )
							{
								CoPOVoucherDetailCost oCost = oPOD.Costs[k];

								// For example, freight 10.00 on a line of 90 with three costs of
								// 30 gives 3.33, 3.33 and finally 10.00 - 6.66 = 3.34.
								if ( k == oPOD.Costs.Count - 1 )
								{
									oCost.Freight = cFreightLeft;
								}
								else if ( oPOD.Amount != 0 )
								{
									// When the line Amount is zero, rows before the last keep
									// whatever Freight they already had, and that value is still
									// subtracted from the remainder.
									oCost.Freight = Numeric.RoundCurrency( (currency)( (double)oPOD.Freight * ( (double)oCost.Amount / (double)oPOD.Amount ) ) );
								}

								cFreightLeft -= oCost.Freight;
							}
						}

						// Each cost row adds to the distribution matching its receipt group,
						// branch and division.
						for ( int k = 0 ; k < oPOD.Costs.Count ; k++ )
						{
							CoPOVoucherDetailCost oCost = oPOD.Costs[k];

							iDistIndex = DG.Utils.Consts.INDEX_INVALID;

							for ( int j = 0 ; j < this.ReceivablePayable.Distributions.Count ; j++ )
							{
								if ( this.ReceivablePayable.Distributions.get_Item(j).BalanceSheetGroupID == oCost.ReceiptBalanceSheetGroupID &&
									this.ReceivablePayable.Distributions.get_Item(j).BranchID == oCost.ReceiptBranchID &&
									this.ReceivablePayable.Distributions.get_Item(j).DivisionID == oCost.ReceiptDivisionID )
								{
									iDistIndex = j;
									break;
								}
							}

							if ( iDistIndex == DG.Utils.Consts.INDEX_INVALID )
							{
								CoARAPReceivablePayableDist oNewDist = new CoARAPReceivablePayableDist();

								oNewDist.BalanceSheetGroupID = oCost.ReceiptBalanceSheetGroupID;
								oNewDist.DivisionID = oCost.ReceiptDivisionID;
								oNewDist.BranchID = oCost.ReceiptBranchID;
								oNewDist.GLTypeID = 1;
								oNewDist.GLID = this.GLID;

								iDistIndex = this._objReceivablePayable.Distributions.Count;
								this._objReceivablePayable.Distributions.Add(oNewDist);
							}

							// The cost Amount already includes its share of freight, so freight is
							// not added again here.
							cAmount = oCost.Amount;

							CoARAPReceivablePayableDist oDist = this.ReceivablePayable.Distributions.get_Item(iDistIndex);

							oDist.Amount += -cAmount;
							oDist.OpenAmount += -cAmount;

							// The item and freight parts enter the term discount base separately.
							// For example, a cost of 33.34 with 3.34 freight and only freight
							// excluded adds -30.00.
							if ( !oPOD.ExcludeItemFromTermsDisc )
							{
								oDist.TermDiscountBaseAmount += -( cAmount - oCost.Freight );
							}

							if ( !oPOD.ExcludeFreightFromTermsDisc )
							{
								oDist.TermDiscountBaseAmount += -oCost.Freight;
							}

							// cTotal sums the positive cost amounts, before any sign is flipped.
							cTotal += cAmount;
						}
					}
					else
					{
						// Non-stocked lines have no cost rows and use their own receipt group,
						// branch and division.
						for ( int j = 0 ; j < this.ReceivablePayable.Distributions.Count ; j++ )
						{
							if ( this.ReceivablePayable.Distributions.get_Item(j).BalanceSheetGroupID == oPOD.ReceiptBalanceSheetGroupID &&
								this.ReceivablePayable.Distributions.get_Item(j).BranchID == oPOD.ReceiptBranchID &&
								this.ReceivablePayable.Distributions.get_Item(j).DivisionID == oPOD.ReceiptDivisionID )
							{
								iDistIndex = j;
								break;
							}
						}

						if ( iDistIndex == DG.Utils.Consts.INDEX_INVALID )
						{
							CoARAPReceivablePayableDist oNewDist = new CoARAPReceivablePayableDist();

							oNewDist.BalanceSheetGroupID = oPOD.ReceiptBalanceSheetGroupID;
							oNewDist.DivisionID = oPOD.ReceiptDivisionID;
							oNewDist.BranchID = oPOD.ReceiptBranchID;
							oNewDist.GLTypeID = 1;
							oNewDist.GLID = this.GLID;

							iDistIndex = this._objReceivablePayable.Distributions.Count;
							this._objReceivablePayable.Distributions.Add(oNewDist);
						}

						// The whole line amount, freight included, goes to one distribution.
						cAmount = oPOD.Amount;

						CoARAPReceivablePayableDist oDist = this.ReceivablePayable.Distributions.get_Item(iDistIndex);

						oDist.Amount += -cAmount;
						oDist.OpenAmount += -cAmount;

						// Same split as for stocked costs, using the line's own freight.
						if ( !oPOD.ExcludeItemFromTermsDisc )
						{
							oDist.TermDiscountBaseAmount += -( cAmount - oPOD.Freight );
						}

						if ( !oPOD.ExcludeFreightFromTermsDisc )
						{
							oDist.TermDiscountBaseAmount += -oPOD.Freight;
						}

						cTotal += cAmount;
					}
				}
			}

			// Tax is added last so it lands in the distributions built above or in new ones.
			cTax = this.PopulateReceivablePayableDistributionForTax(oInvoiceBase);

			// For example, details of 150 and tax of 12 give Amount 162, receivable payable Amount
			// -162 and OpenAmount -162; Due and AdjTotal also become 162.
			this.Amount = cTotal + cTax;
			this.ReceivablePayable.Amount = (double)( -this.Amount );
			this.Due = this.Amount;
			this.AdjTotal = this.Due;
			this.ReceivablePayable.OpenAmount = (double)( -this.Due );
			// The unapplied amount is reset to zero on every rebuild.
			this.ReceivablePayable.OrigUnappliedAmount = 0;
		}

		/// <summary>
		/// Adds the tax distributions to the receivable payable distributions
		/// </summary>
		/// <param name="oInvoiceBase">The voucher whose tax is distributed</param>
		/// <returns>The total tax</returns>
		private currency PopulateReceivablePayableDistributionForTax(CoAPVoucher oInvoiceBase)
		{
			// Adds each non-zero tax amount to the matching receivable payable distribution and
			// returns the unsigned total tax.
			currency cTax = 0;
			int iDistIndex = 0;

			if ( oInvoiceBase.TaxDetails != null )
			{
				for ( int i = 0 ; i < oInvoiceBase.TaxDetails.Count ; i++ )
				{
					// Tax details with distributions place each distribution by its own keys;
					// those without use the detail's keys.
					if ( oInvoiceBase.TaxDetails[i].Distributions.Count > 0 )
					{
						for ( int j = 0 ; j < oInvoiceBase.TaxDetails[i].Distributions.Count ; j++ )
						{
							CoShTaxDetail oTaxDist = oInvoiceBase.TaxDetails[i].Distributions.get_Item(j);

							// Zero amounts are skipped, so they neither add to cTax nor create
							// distributions.
							if ( oTaxDist.Amount != 0 )
							{
								cTax += oTaxDist.Amount;

								iDistIndex = DG.Utils.Consts.INDEX_INVALID;

								for ( int k = 0 ; k < this.ReceivablePayable.Distributions.Count ; k++ )
								{
									if ( this.ReceivablePayable.Distributions.get_Item(k).BalanceSheetGroupID == oTaxDist.BalanceSheetGroupID &&
										this.ReceivablePayable.Distributions.get_Item(k).BranchID == oTaxDist.BranchID &&
										this.ReceivablePayable.Distributions.get_Item(k).DivisionID == oTaxDist.DivisionID )
									{
										iDistIndex = k;
										break;
									}
								}

								if ( iDistIndex == DG.Utils.Consts.INDEX_INVALID )
								{
									CoARAPReceivablePayableDist oNewDist = new CoARAPReceivablePayableDist();

									oNewDist.BalanceSheetGroupID = oTaxDist.BalanceSheetGroupID;
									oNewDist.DivisionID = oTaxDist.DivisionID;
									oNewDist.BranchID = oTaxDist.BranchID;
									// A new tax-only distribution gets GLTypeID 1 without an
									// apply-to voucher and 2 with one.
									oNewDist.GLTypeID = ( this.ApplyToID == DG.DB.Utils.Basic.IDNull ? 1 : 2 );
									oNewDist.GLID = this.GLID;

									iDistIndex = this._objReceivablePayable.Distributions.Count;
									this._objReceivablePayable.Distributions.Add(oNewDist);
								}

								CoARAPReceivablePayableDist oDist = this.ReceivablePayable.Distributions.get_Item(iDistIndex);

								// Tax also raises the term discount base, so discounts are figured
								// on tax-inclusive amounts.
								oDist.Tax += -oTaxDist.Amount;
								oDist.Amount += -oTaxDist.Amount;
								oDist.TermDiscountBaseAmount += -oTaxDist.Amount;
								oDist.OpenAmount += -oTaxDist.Amount;
							}
						}
					}
					else
					{
						// No distributions: the detail's own amount and keys are used.
						CoShTaxDetail oTaxDetail = oInvoiceBase.TaxDetails[i];

						// This amount counts toward cTax even if no distribution matches below,
						// since no new distribution is created on this path.
						if ( oTaxDetail.Amount != 0 )
						{
							cTax += oTaxDetail.Amount;

							for ( int k = 0 ; k < this.ReceivablePayable.Distributions.Count ; k++ )
							{
								if ( this.ReceivablePayable.Distributions.get_Item(k).BalanceSheetGroupID == oTaxDetail.BalanceSheetGroupID &&
									this.ReceivablePayable.Distributions.get_Item(k).BranchID == oTaxDetail.BranchID &&
									this.ReceivablePayable.Distributions.get_Item(k).DivisionID == oTaxDetail.DivisionID )
								{
									CoARAPReceivablePayableDist oDist = this.ReceivablePayable.Distributions.get_Item(k);

									oDist.Tax += -oTaxDetail.Amount;
									oDist.Amount += -oTaxDetail.Amount;
									// Open amount grows only when the voucher is not applied to
									// another.
									oDist.OpenAmount += ( this.ApplyToID == DG.DB.Utils.Basic.IDNull ? -oTaxDetail.Amount : (currency)0 );
									break;
								}
							}
						}
					}
				}
			}

			// The total is positive and is added to the detail total in the caller.
			return cTax;
		}

		/// <summary>
		/// A/P credit lines posted against assets must not leave an asset below zero. The stored
		/// cost plus accumulated depreciation, plus all of this voucher's A/P lines for that asset,
		/// must stay at or above zero; P/O vouchers always pass.
		/// </summary>
		private bool ValidateAssets()
		{
			bool bValid = false;
			currency cAmt = 0;
			string sAssetIDs = String.Empty;
			SQLString oSQL = null;
			Results oRes = null;

			oSQL = new SQLString();

			if ( this.Type_AP )
			{
				for ( int i = 0 ; i < this.APDetails.Count ; i++ )
				{
					if ( this.APDetails[i].AssetID > 0 )
					{
						// Only assets with at least one negative line are checked.
						if ( this.APDetails[i].Amount < 0 ) // Only credits count
						{
							sAssetIDs += this.APDetails[i].AssetID + ",";
						}
					}
				}

				if ( sAssetIDs.Length > 0 ) // We found assets with credits
				{
					// Drops the trailing comma left by the loop.
					sAssetIDs = sAssetIDs.Substring(0, sAssetIDs.Length - 1);

					oSQL.Reset();
					oSQL.Append("SELECT AssetID,CostOrBasis + AccumDeprBook [Amount] FROM GLAssets WHERE AssetID IN ([@AssetIDs])");
					// The ID list is inserted into the IN clause as prepared text.
					oSQL.addPreparedString("@AssetIDs", sAssetIDs);

					if ( Connection.ExecuteSQLStringWithRs( oSQL, out oRes ) )
					{
						while ( oRes.HasMoreRecords() )
						{
							cAmt = oRes.FieldValueCurrency("Amount");

							// Every line for the asset is summed, positive ones too. For example,
							// a value of 1000 with lines of -1200 and +100 gives -100, so the
							// voucher is rejected.
							for ( int i = 0 ; i < this.APDetails.Count ; i++ )
							{
								if ( this.APDetails[i].AssetID == oRes.FieldValueInt("AssetID") )
								{
									cAmt += this.APDetails[i].Amount;
								}
							}

							if ( cAmt < 0 )
							{
								return(false);
							}

							oRes.MoveNext();
						}
					}
				}

			}

			// Reached when no asset is checked or none goes negative.
			bValid = true;
			oSQL = null;
			Connection.CloseResults(oRes);

			return(bValid);
		}
		/// <summary>
		/// Saves the voucher as a new voucher.
		/// </summary>
		public int Save()
		{
			// Plain save with no quote to clear.
			return Save(IDNull);
		}

		/// <summary>
		/// Checks rights and input, builds the receivable payable, then in one transaction numbers
		/// the voucher, saves the receivable payable, inserts header, details and tax, and posts.
		/// iQVoucherID names a quote whose rows are deleted on success for "STP" or "PRV" vouchers.
		/// </summary>
		public int Save(int iQVoucherID)
		{
			int iVoucherID = 0;
			int iNewVoucherID = 0;

			string sSql = string.Empty;
			bool bOwnTrans = false;
			Command oCmd = new Command();
			SQLStatement oSt = null;
			Results oResults = null;

			try
			{
				// The rights checked depend on the voucher type; an unknown type ends the save
				// here.
				switch ( this.VoucherType )
				{
					case "I" :
						CheckRights( "APInvoices", CO_RIGHTS_ENUM.MODIFY );
						break;
					case "DM" :
						CheckRights( "APDebitMemos", CO_RIGHTS_ENUM.MODIFY );
						break;
					case "CM":
						CheckRights( "APCreditMemos", CO_RIGHTS_ENUM.MODIFY );
						break;
					default :
						throw ( new ApplicationException( "'" + this.VoucherType + "' is not a valid voucher type." ) );
				}

				//Only invoices ( and copied invoices ) can have 0 receivable payables.
				if ( this.ApplyToID != 0 )
				{
					// Reads the apply-to voucher's vendor; a different vendor stops the save with
					// a message.
					sSql = "SELECT VendorID " +
						"FROM APVouchers " +
						"WHERE VoucherID = " + this.ApplyToID;

					if ( Connection.GetResults(sSql, out oResults) )
					{
						if ( oResults.FieldValueInt("VendorID") != this.VendorID )
						{
							Connection.CloseResults(oResults);
							throw new InformationalException( "The vendors on the apply to voucher and this document are not the same.\r\nPlease reselect the apply to voucher.");
						}
					}
					Connection.CloseResults(oResults);
				}

				// Module must be exactly "A/P" or "P/O".
				if ( this.Module != "A/P" && this.Module != "P/O" )
				{
					throw ( new ApplicationException("The module was not set correctly for the APVoucher class"));
				}

				// Asset values are checked before any writes.
				if ( this.ValidateAssets() == false )
				{
					iVoucherID = -1;
					throw ( new InformationalException("This transaction will cause one or more asset's value to go negative.\r\nThis transaction cannot be completed."));
				}

				// The header branch is derived from the details before saving.
				this.SetVoucherHeaderBranch();

				// Header values are copied onto the receivable payable before its distributions
				// are built and saved.
				this.ReceivablePayable.TransactionTypeID = this.TransactionTypeID;
				this.ReceivablePayable.VendorID = this.VendorID;
				this.ReceivablePayable.Period = this.Period;
				this.ReceivablePayable.DueDate = this.DueDate;
				this.ReceivablePayable.Date = this.TransDate;
				this.ReceivablePayable.DatePeriod = this.DatePeriod;

				this.PopulateReceivablePayableDistributions(this);

				// An invoice with no payment schedule gets one payment from TransDate to DueDate
				// for the full Amount.
				if ( this.VoucherType == "I" && this.ReceivablePayable.Schedule.Payments.Count == 0 )
				{
					// No schedule to cause the distributions - Always has one initial one
					this.ReceivablePayable.Schedule.CreateSchedule( 1, this.TransDate, this.DueDate, this.Amount );
				}

				Boolean bNextVoucherNum = false;
				if ( this.ApplyToID != DG.DB.Utils.Basic.IDNull )
				{
					// When applied to another voucher, that voucher's receivable payable is looked
					// up, its distributions are adjusted, and an update of its open amounts is
					// prepared.
					int ReceivablePayableID = DG.DB.Connection.GetSingleDBValueInt( "ReceivablePayableID", "APVouchers", " VoucherID = " + this.ApplyToID );

					// Modify distributions for the applied to document
					this.ReceivablePayable.DistributeAmountOnVoidOrApply( ReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher, false, this.IsVoid );
					this._objReceivablePayable.PrepareAppliedToSqlUpdateStatementForOpenAmounts();

					// Due becomes what stays open on this voucher after the application.
					this.Due = -this.ReceivablePayable.OpenAmount;
				}

				bOwnTrans = false;

				// bOwnTrans is passed by ref to BeginTrans and CommitTrans; the finally block
				// rolls back only while it is still true, so an exception between them undoes this
				// method's writes.
				DG.DB.Connection.BeginTrans("Save", ref bOwnTrans);

				bNextVoucherNum = false;
				// Only the "(Next)" placeholder draws a number; a voucher that already has one
				// keeps it.
				if (DG.Utils.Consts.IsNextRegCounterKey(this.VoucherNumber))	// We can have a voucher number while "void saving", so only do next if the value is (Next)
				{
					bNextVoucherNum = true;
					while (bNextVoucherNum == true)
					{
						// The counter is asked again until it returns a number not already used by
						// a voucher of the same type.
						this.VoucherNumber = DG.DB.Utils.Core.GetRegCounterEZ(REG_SUBKEY_ENUM.JOURNAL_ENTRIES,this.VoucherType );
						sSql = "SELECT 1 FROM APVouchers WHERE Type = " + DG.DB.Utils.Basic.SQLQuotedString(this.VoucherType) + " AND VoucherNumber = " + DG.DB.Utils.Basic.SQLQuotedString(this.VoucherNumber) ;
						//if a resultset is returned, check again that the voucher number doesn't exist
						if( DG.DB.Connection.GetResults(sSql, out oResults) )
						{
							bNextVoucherNum = true;
						}
						else
						{
							bNextVoucherNum = false;
						}
						DG.DB.Connection.CloseResults(oResults);
					}
				}

				this.ReceivablePayable.Reference = this.VoucherNumber;
				// The receivable payable is saved first because the header row stores its ID.
				this.ReceivablePayableID = this.ReceivablePayable.Save();

				// The voucher ID comes from a counter, not from the database insert.
				iVoucherID = DG.DB.Utils.Core.GetCounter("APVouchers", "VoucherID");

				oSt = new SQLStatement();
				oSt.Reset("APVouchers");
				oSt.addInt("VoucherID", iVoucherID);
				oSt.addString("VoucherNumber", this.VoucherNumber);
				oSt.addString("Batch", this.Batch);
				oSt.addString("Type", this.VoucherType);
				oSt.addString("SubType", this.SubType);
				oSt.addInt("VendorID", this.VendorID);
				oSt.addZNInt("ApplyToID", this.ApplyToID);
				oSt.addString("InvoiceNumber", this.InvoiceNumber);
				oSt.addString("Description", this.Description, 255);
				oSt.addDate("Date", this.TransDate);
				oSt.addInt("DatePeriod", this.DatePeriod);
				oSt.addInt("Period", this.Period);
				oSt.addString("PONumber", this.PONumber);
				oSt.addZNInt("TermID", this.TermID);
				oSt.addDouble("TermDiscountRate", this.TermDiscountRate);

				// The discount date is written only alongside a non-zero rate.
				if ( this.TermDiscountRate != 0 )
				{
					oSt.addZNDate("TermDiscountDate", this.TermDiscountDate);
				}
				else
				{
					oSt.addPreparedString("TermDiscountDate", "NULL");
				}
				oSt.addInt("ReceivablePayableID", this.ReceivablePayableID);
				oSt.addDate("DueDate", this.DueDate);
				oSt.addZNInt("PurchaserID", this.PurchaserID);
				oSt.addString("Remarks", this.Remarks);
				oSt.addInt("GLID", this.GLID);
				oSt.addZNInt("BranchID", this.BranchID);
				oSt.addInt("APBranchID", this.APBranchID);
				oSt.addZNInt("JobID", this.JobID);
				oSt.addZNInt("OnHoldCodeID", this.OnHoldCodeID);
				oSt.addString("Module", this.Module);
				// The Source column receives VoucherType, and Reference is written empty.
				oSt.addString("Source", this.VoucherType);
				oSt.addString("Reference", "");
				oSt.addCurrency("Total", this.Amount);
				oSt.addCurrency("AdjTotal", this.AdjTotal);
				oSt.addCurrency("Due", this.Due);
				oSt.addInt("TransactionTypeID", this.TransactionTypeID);
				oSt.addZNInt("NoteID", this.NoteID);
				oSt.addInt("NoteFlag", this.NoteFlag);
				oSt.addCurrency("Tax", this.Tax);
				oSt.addZNInt("TaxCodeID", this.TaxCodeID);
				oSt.addZNInt("TaxExemptCodeID", this.TaxExemptCodeID);
				oSt.addBool("Taxable", this.Taxable);
				oSt.addString("CreatorID", Common.AppUserName);
				oSt.addString("UpdatorID", Common.AppUserName);
				oSt.addZNDate("CoverageFromDate", this.CoverageFromDate);
				oSt.addZNDate("CoverageToDate", this.CoverageToDate);
				oSt.addZNInt("TaxUtilityConsumptionTypeID", this.TaxUtilityTaxConsumptionTypeID);

				Connection.ExecuteStatement(oSt, SQLStatement.StatementType.INSERT, false);

				// A/P lines get DetailIDs 1, 2, 3 and so on by position, whatever IDs they had
				// when loaded.
				if ( this.Type_AP )
				{
					for ( int i = 0 ; i < this.APDetails.Count ; i++ )
					{
						oSt.Reset("APVoucherDetails");
						oSt.addInt("VoucherID", iVoucherID);
						oSt.addInt("DetailID", (i + 1));
						oSt.addString("Description", this.APDetails[i].Description);
						oSt.addInt("GLID", this.APDetails[i].GLID);
						oSt.addZNInt("DeptID", this.APDetails[i].DeptID);
						oSt.addZNInt("BranchID", this.APDetails[i].BranchID);
						oSt.addZNInt("DivisionID", this.APDetails[i].DivisionID);
						oSt.addZNInt("BalanceSheetGroupID", this.APDetails[i].BalanceSheetGroupID);
						// Line amounts are rounded to currency before insert.
						oSt.addCurrency("Amount", Numeric.RoundCurrency(this.APDetails[i].Amount));
						oSt.addZNInt("AssetID", this.APDetails[i].AssetID);
						oSt.addZNInt("CustomerID", this.APDetails[i].CustomerID);
						oSt.addZNInt("ContractID", this.APDetails[i].ContractID);
						oSt.addZNInt("EquipmentID", this.APDetails[i].EquipmentID);
						oSt.addZNInt("ItemID", this.APDetails[i].ItemID);
						oSt.addZNInt("ContractDetailID", this.APDetails[i].ContractDetailID);
						oSt.addZNInt("ContractDetailLinkFlag", this.APDetails[i].ContractDetailLinkFlag);
						oSt.addZNDate("CoverageFromDate", this.APDetails[i].CoverageFromDate);
						oSt.addZNDate("CoverageToDate", this.APDetails[i].CoverageToDate);
						oSt.addZNInt("ApplyToInvoiceID", this.APDetails[i].ApplyToInvoiceID);
						oSt.addZNInt("JobID", this.APDetails[i].JobID);

						oSt.addZNInt("TaxCodeID", this.APDetails[i].TaxCodeID);
						oSt.addZNInt("TaxExemptCodeID", this.APDetails[i].TaxExemptCodeID);
						oSt.addZNInt("TaxFlagID", this.APDetails[i].TaxFlagID);
						oSt.addInt("TaxFlag", this.APDetails[i].TaxFlag);
						oSt.addInt("TaxUtilityTaxAuthorityID", this.APDetails[i].TaxUtilityTaxAuthorityID);
						oSt.addBool("Taxable", this.APDetails[i].Taxable);
						oSt.addString("CreatorID", Common.AppUserName);
						oSt.addString("UpdatorID", Common.AppUserName);

						oSt.addBool("ExcludeFromTermsDisc", this.APDetails[i].ExcludeFromTermsDisc);
						Connection.ExecuteStatement(oSt, SQLStatement.StatementType.INSERT, false);

						#region [ Tax Utility ]

						// Tax utility rows reuse the parent line's DetailID so Load can read them
						// back per line.
						if ( this.APDetails[i].TaxUtilityTaxDetailsAR.Count > 0 )
						{
							for ( int k = 0 ; k < this.APDetails[i].TaxUtilityTaxDetailsAR.Count ; k++ )
							{
								oSt.Reset("APVoucherARTaxDetails");
								oSt.addInt("VoucherID", iVoucherID);
								oSt.addInt("DetailID", (i + 1));
								oSt.addInt("InvoiceTaxDetailID", this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(k).InvoiceTaxDetailID);
								oSt.addInt("ApplicationReceivablePayableDistID", this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(k).ApplicationReceivablePayableDistID);
								oSt.addCurrency("DistApplicationAmount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(k).DistApplicationAmount));
								oSt.addCurrency("DistTaxedAmount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(k).DistTaxedAmount));
								oSt.addCurrency("DistNonTaxedAmount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(k).DistNonTaxedAmount));
								oSt.addCurrency("Amount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(k).Amount));
								oSt.addString("CreatorID", Common.AppUserName);
								oSt.addString("UpdatorID", Common.AppUserName);

								Connection.ExecuteStatement(oSt, SQLStatement.StatementType.INSERT, false);
							}

						}

						if ( this.APDetails[i].TaxUtilityTaxDetailsAP.Count > 0 )
						{
							for ( int k = 0 ; k < this.APDetails[i].TaxUtilityTaxDetailsAP.Count ; k++ )
							{
								oSt.Reset("APVoucherAPTaxDetails");
								oSt.addInt("VoucherID", iVoucherID);
								oSt.addInt("DetailID", (i + 1));
								oSt.addInt("VoucherTaxDetailID", this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(k).VoucherTaxDetailID);
								oSt.addInt("ApplicationReceivablePayableDistID", this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(k).ApplicationReceivablePayableDistID);
								oSt.addCurrency("DistApplicationAmount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(k).DistApplicationAmount));
								oSt.addCurrency("DistTaxedAmount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(k).DistTaxedAmount));
								oSt.addCurrency("DistNonTaxedAmount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(k).DistNonTaxedAmount));
								oSt.addCurrency("Amount", Numeric.RoundCurrency(this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(k).Amount));
								oSt.addString("CreatorID", Common.AppUserName);
								oSt.addString("UpdatorID", Common.AppUserName);

								Connection.ExecuteStatement(oSt, SQLStatement.StatementType.INSERT, false);
							}

						}

						#endregion

					}

					// Tax details are inserted before posting so the procedure sees them.
					this.SaveTaxDetails(iVoucherID);

					oCmd = new Command();
					// The posting procedure gets the header values and the receivable payable ID;
					// the P/O branch calls PO_PostVoucher the same way.
					oCmd.SetProcedure("AP_PostVoucher", 14);

					oCmd.AddInt("@vi_VoucherID", iVoucherID);
					oCmd.AddString("@vs_VoucherNumber", this.VoucherNumber, 15);
					oCmd.AddString("@vs_Type", this.VoucherType, 2);
					oCmd.AddInt("@vi_VendorID", this.VendorID);
					oCmd.AddString("@vs_VendorNumber", this.VendorNumber);
					oCmd.AddString("@vs_VendorName", this.VendorName);
					oCmd.AddString("@vs_VoucherDescription", this.Description, 255);
					oCmd.AddDate("@vd_Date", this.TransDate);
					oCmd.AddInt("@vi_DatePeriod", this.DatePeriod);
					oCmd.AddInt("@vi_Period", this.Period);
					oCmd.AddString("@vs_UserID", Common.AppUserName, 8);
					oCmd.AddCurrency("@vm_VoucherTotal", this.Amount);
					oCmd.AddInt("@vi_TransactionTypeID", this.TransactionTypeID);
					oCmd.AddInt("@vi_ReceivablePayableID", this.ReceivablePayableID);

					Connection.ExecuteCommand(oCmd);
					oCmd = null;

					// Runs only when a quote ID was passed for an "STP" or "PRV" voucher.
					if ((this.SubType == "STP" || this.SubType == "PRV") && iQVoucherID != IDNull)
					{
						// With tax cycles enabled, each distinct tax authority's cycle is moved
						// forward one period: start becomes AddCycle(start), and end becomes one
						// day before the cycle after the new start.
						if (DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.JOURNAL_ENTRIES, "APVoucherARTaxCycles"))
						{
							// Keys are detail positions and values are authority IDs;
							// ContainsValue is what makes each authority advance only once.
							Dictionary<int, int> iarrAuth = new Dictionary<int, int>();

							for (int i = 0; i < this.APDetails.Count; i++)
							{
								if (!iarrAuth.ContainsValue(this.APDetails[i].TaxUtilityTaxAuthorityID))
								{
									CoShTaxAuthority nt = new CoShTaxAuthority();

									nt.Load(this.APDetails[i].TaxUtilityTaxAuthorityID);

									if (nt.TaxBillingCycleID != DG.DB.Utils.Basic.IDNull &&
										nt.TaxCycleStart != DG.DB.Utils.Basic.DateNull &&
										nt.TaxCycleEnd != DG.DB.Utils.Basic.DateNull)
									{
										CoSCBillingCycle oCycle = new CoSCBillingCycle();

										oCycle.Load(nt.TaxBillingCycleID);

										nt.TaxCycleStart = oCycle.AddCycle(nt.TaxCycleStart).Date;
										nt.TaxCycleEnd = oCycle.AddCycle(nt.TaxCycleStart).AddDays(-1).Date;

										nt.Save();
									}

									iarrAuth.Add(i, this.APDetails[i].TaxUtilityTaxAuthorityID);
								}
							}
						}

						// Quote rows are deleted child tables first, header last.
						oSt = new SQLStatement();

						// Its a quote, clear the Quotes
						oSt.Reset("APQVoucherARTaxDetails");
						oSt.Where.Append("QVoucherID=[@QVoucherID]");
						oSt.Where.addInt("@QVoucherID", iQVoucherID);
						Connection.ExecuteStatement(oSt, SQLStatement.StatementType.DELETE);

						oSt.Reset("APQVoucherAPTaxDetails");
						oSt.Where.Append("QVoucherID=[@QVoucherID]");
						oSt.Where.addInt("@QVoucherID", iQVoucherID);
						Connection.ExecuteStatement(oSt, SQLStatement.StatementType.DELETE);

						oSt.Reset("APQVoucherDetails");
						oSt.Where.Append("QVoucherID=[@QVoucherID]");
						oSt.Where.addInt("@QVoucherID", iQVoucherID);
						Connection.ExecuteStatement(oSt, SQLStatement.StatementType.DELETE);

						oSt.Reset("APQVouchers");
						oSt.Where.Append("QVoucherID=[@QVoucherID]");
						oSt.Where.addInt("@QVoucherID", iQVoucherID);
						Connection.ExecuteStatement(oSt, SQLStatement.StatementType.DELETE);

						oSt = null;
					}
				}
				else
				{
					// P/O lines are also renumbered 1, 2, 3 and so on by position.
					for ( int i = 0 ; i < this.PODetails.Count ; i++ )
					{
						CoPOVoucherDetail oPOD = this.PODetails[i];

						oSt.Reset("POVoucherDetails");
						oSt.addInt("VoucherID", iVoucherID);
						oSt.addInt("DetailID", (i + 1));
						oSt.addZNInt("ReceiptID", oPOD.ReceiptID);
						oSt.addZNInt("ReceiptDetailID", oPOD.ReceiptDetailID);
						oSt.addZNInt("ItemID", oPOD.ItemID);
						oSt.addString("SerialNumber", oPOD.SerialNumber);
						oSt.addString("Description", oPOD.Description);
						oSt.addDouble("Quantity", oPOD.Quantity);
						oSt.addString("UM", oPOD.UM);
						oSt.addDouble("ConvFactor", oPOD.ConvFactor);
						oSt.addCurrency("Price", oPOD.Price);
						oSt.addString("Discount", oPOD.Discount.ToString());
						oSt.addCurrency("Freight", Numeric.RoundCurrency(oPOD.Freight));
						oSt.addBool("Stocked", oPOD.Stocked);
						oSt.addInt("PurchaseGLID", oPOD.PurchaseGLID);
						oSt.addZNInt("PurchaseDeptID", oPOD.PurchaseDeptID);
						oSt.addZNInt("AdjGLID", oPOD.AdjGLID);
						oSt.addZNInt("AdjDeptID", oPOD.AdjDeptID);
						oSt.addZNInt("ReceiptGLID", oPOD.ReceiptGLID);
						oSt.addZNInt("ReceiptDeptID", oPOD.ReceiptDeptID);

						// Branch, division and group columns are written on the line only for
						// non-stocked items; stocked lines carry them on their cost rows.
						if (  oPOD.Stocked == false )
						{
							// Not the below fields are not modifiable by the user
							oSt.addInt("ReceiptBranchID", oPOD.ReceiptBranchID);
							oSt.addInt("ReceiptDivisionID", oPOD.ReceiptDivisionID);
							oSt.addInt("ReceiptBalanceSheetGroupID", oPOD.ReceiptBalanceSheetGroupID);

							oSt.addInt("PurchaseBranchID", oPOD.PurchaseBranchID);
							oSt.addInt("PurchaseDivisionID", oPOD.PurchaseDivisionID);
							oSt.addInt("PurchaseBalanceSheetGroupID", oPOD.PurchaseBalanceSheetGroupID);

							oSt.addInt("AdjBranchID", oPOD.AdjBranchID);
							oSt.addInt("AdjDivisionID", oPOD.AdjDivisionID);
							oSt.addInt("AdjBalanceSheetGroupID", oPOD.AdjBalanceSheetGroupID);
						}

						oSt.addZNString("LineNumber", oPOD.LineNumber);

						// A component stores its parent's PO detail ID, the same key Load's kit
						// pairing matches on.
						if ( oPOD.IsItemAKitComponent )
						{
							oSt.addZNInt("ParentKitID", ((CoPOVoucherDetail)oPOD.KitParent).PODetailID);
						}

						oSt.addCurrency("DisplayPrice", oPOD.DisplayPrice);
						oSt.addZNDouble("KitComponentQuantity", oPOD.KitComponentQuantity);
						oSt.addZNDouble("KitComponentWeighting", oPOD.KitComponentWeighting);

						// A kit line not loaded from a saved voucher takes the kit-tracking flag
						// from the registry; otherwise the column is not written.
						if ( oPOD.IsItemAKit && oPOD.DetailID == 0 )
						{
							oSt.addBool("TrackKitDiscount", DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.INVENTORY, "EnabledNonInventoryKitTrackingPurchasing"));
						}

						oSt.addDouble("Received", oPOD.Received);
						oSt.addCurrency("Amount", oPOD.Amount);
						oSt.addBool("ExcludeItemFromTermsDisc", oPOD.ExcludeItemFromTermsDisc);
						oSt.addBool("ExcludeFreightFromTermsDisc", oPOD.ExcludeFreightFromTermsDisc);
						oSt.addBool("UpdateVendorCost", oPOD.UpdateVendorCost);
						oSt.addZNInt("TaxCodeID", oPOD.TaxCodeID);
						oSt.addZNInt("TaxExemptCodeID", oPOD.TaxExemptCodeID);
						oSt.addZNInt("TaxFlagID", oPOD.TaxFlagID);
						oSt.addInt("TaxFlag", oPOD.TaxFlag);
						oSt.addBool("Taxable", oPOD.Taxable);
						oSt.addString("CreatorID", Common.AppUserName);
						oSt.addString("UpdatorID", Common.AppUserName);

						Connection.ExecuteStatement(oSt, SQLStatement.StatementType.INSERT, false);

						// Stocked lines insert one cost row each, under the line's new DetailID.
						if ( oPOD.Stocked )
						{
							for ( int k = 0 ; k < oPOD.Costs.Count ; k++ )
							{

								CoPOVoucherDetailCost oCost = oPOD.Costs[k];

								oSt.Reset("POVoucherDetailCosts");
								oSt.addInt("VoucherID", iVoucherID);
								oSt.addInt("DetailID", (i + 1));
								oSt.addInt("ReceiptDetailCostID", oCost.ReceiptDetailCostID);
								oSt.addInt("ItemID", oCost.ItemID);
								oSt.addString("SerialNumber", oCost.SerialNumber);
								oSt.addInt("WarehouseID", oCost.WarehouseID);
								oSt.addInt("BinID", oCost.BinID);
								oSt.addInt("StockTypeID", oCost.StockTypeID);

								oSt.addInt("ReceiptBranchID", oCost.ReceiptBranchID);
								oSt.addInt("ReceiptDivisionID", oCost.ReceiptDivisionID);
								oSt.addInt("ReceiptBalanceSheetGroupID", oCost.ReceiptBalanceSheetGroupID);
								oSt.addZNInt("ReceiptIntercompanyGLID", oCost.ReceiptIntercompanyGLID);
								oSt.addInt("PurchaseBranchID", oCost.PurchaseBranchID);
								oSt.addInt("PurchaseDivisionID", oCost.PurchaseDivisionID);
								oSt.addInt("PurchaseBalanceSheetGroupID", oCost.PurchaseBalanceSheetGroupID);
								oSt.addZNInt("PurchaseIntercompanyGLID", oCost.PurchaseIntercompanyGLID);
								oSt.addInt("AdjBranchID", oCost.AdjBranchID);
								oSt.addInt("AdjDivisionID", oCost.AdjDivisionID);
								oSt.addInt("AdjBalanceSheetGroupID", oCost.AdjBalanceSheetGroupID);

								oSt.addDouble("Quantity", oCost.Quantity);
								oSt.addCurrency("Amount", oCost.Amount);
								oSt.addString("CreatorID", Common.AppUserName);
								oSt.addString("UpdatorID", Common.AppUserName);

								Connection.ExecuteStatement(oSt, SQLStatement.StatementType.INSERT, false);
							}
						}
					}

					//Save the tax details
					this.SaveTaxDetails(iVoucherID);

					// Reuses the Command created at the start of the method.
					oCmd.SetProcedure("PO_PostVoucher", 14);

					oCmd.AddInt("@vi_VoucherID", iVoucherID);
					oCmd.AddString("@vs_VoucherNumber", this.VoucherNumber, 15);
					oCmd.AddString("@vs_Type", this.VoucherType, 2);
					oCmd.AddInt("@vi_VendorID", this.VendorID);
					oCmd.AddString("@vs_VendorNumber", this.VendorNumber);
					oCmd.AddString("@vs_VendorName", this.VendorName);
					oCmd.AddString("@vs_VoucherDescription", this.Description, 255);
					oCmd.AddDate("@vd_Date", this.TransDate);
					oCmd.AddInt("@vi_DatePeriod", this.DatePeriod);
					oCmd.AddInt("@vi_Period", this.Period);
					oCmd.AddString("@vs_UserID", Common.AppUserName, 8);
					oCmd.AddCurrency("@vm_VoucherTotal", this.Amount);
					oCmd.AddInt("@vi_TransactionTypeID", this.TransactionTypeID);
					oCmd.AddInt("@vi_ReceivablePayableID", this.ReceivablePayableID);

					Connection.ExecuteCommand(oCmd);
					oCmd = null;
				}

				// VoucherID is updated only after the commit, so a failed save leaves it
				// unchanged.
				Connection.CommitTrans("Save", ref bOwnTrans);

				this.VoucherID = iVoucherID;
				iNewVoucherID = iVoucherID;

			}
			finally
			{
				if ( bOwnTrans == true )
				{
					Connection.RollbackTrans( "Save", bOwnTrans );
				}
			}

			return iNewVoucherID;
		}

		/// <summary>
		/// Saves the description, remarks and PO number of an existing voucher and notes the change
		/// </summary>
		/// <returns>Always 0</returns>
		public int SaveLimitedEdit()
		{
			// Updates only description, remarks and PO number of an existing voucher, and records
			// which of them changed in an event note.
			int iVoucherID = 0;
			bool bOwnTrans = false;
			SQLStatement oSt = null;
			StringBuilder oSB = new StringBuilder(string.Empty);

			try
			{
				// Limited edits check EDIT rights, where Save checks MODIFY.
				switch ( this.VoucherType )
				{
					case "I" :
						CheckRights( "APInvoices", CO_RIGHTS_ENUM.EDIT );
						break;
					case "DM" :
						CheckRights( "APDebitMemos", CO_RIGHTS_ENUM.EDIT );
						break;
					case "CM":
						CheckRights( "APCreditMemos", CO_RIGHTS_ENUM.EDIT );
						break;
					default :
						throw ( new ApplicationException("'" + this.VoucherType + "' is not a valid voucher type.") );
				}

				// Update and note share one transaction.
				DG.DB.Connection.BeginTrans("CoAPVoucher.SaveLimitedEdit", ref bOwnTrans);

				oSt = new SQLStatement();

				//Only run update if fields have actaully been changes
				if ( this.Remarks != this._sOrigRemarks ||
					this.Description != _sOrigDescription ||
					this.PONumber != this._sOrigPONumber )
				{
					// All three fields are written even if only one changed.
					oSt.Reset("APVouchers");
					oSt.addString("Description", this.Description);
					oSt.addString("Remarks", this.Remarks);
					oSt.addString("PONumber", this.PONumber);
					oSt.addString("UpdatorID", Common.AppUserName);
					oSt.addPreparedString("LastUpdate", "GETDATE()");
					oSt.Where.Append("VoucherID = [@InvoiceID]");
					oSt.Where.addInt("@InvoiceID", this.VoucherID);

					DG.DB.Connection.ExecuteStatement(oSt,  SQLStatement.StatementType.UPDATE, false);
				}

				// The note text lists each changed field on its own tab-indented line.
				if ( this.Remarks != this._sOrigRemarks )
				{
					// Remarks starts a new builder, which is fine because it is always the first
					// possible entry.
					oSB = new StringBuilder("\tRemarks\r\n");
				}

				if ( this.Description != this._sOrigDescription )
				{
					oSB.Append("\tDescription\r\n");
				}

				if ( this.PONumber != this._sOrigPONumber )
				{
					oSB.Append("\tPO Number\r\n");
				}

				oSt = null;

				// No change means no note.
				if ( oSB.ToString() != "" )
				{
					CoDBUtilities.CreateEventNote("APVoucher", "VoucherID", this.VoucherID, "The following data was updated:\r\n" + oSB.ToString());
				}

				DG.DB.Connection.CommitTrans("CoAPVoucher.SaveLimitedEdit", ref bOwnTrans);
			}
			finally
			{
				if ( bOwnTrans == true )
				{
					DG.DB.Connection.RollbackTrans("CoAPVoucher.SaveLimitedEdit", bOwnTrans);
				}
			}

			return iVoucherID;

		}

		/// <summary>
		/// For A/P, the header branch is the first line's branch, or 2 when lines differ, or 0 with
		/// no lines. For P/O, only positive purchase branches count, and with none it is 0. For
		/// example, P/O branches 0, 3, 3 give 3, while 3 and 4 give 2.
		/// </summary>
		private void SetVoucherHeaderBranch()
		{
			int iBranchID = 0;
			bool bMultiBranch = false;
			bool bInit = false;
			if ( Type_AP )
			{
				for ( int i = 0 ; i < this.APDetails.Count ; i ++ )
				{
					// The first A/P line sets the reference branch, even when its branch is not
					// positive.
					if ( i == 0 )
					{
						iBranchID = this.APDetails[i].BranchID;
					}

					if ( this.APDetails[i].BranchID != iBranchID )
					{
						bMultiBranch = true;
						break;
					}
				}

				if ( bMultiBranch )
				{
					this.BranchID =  2;
				}
				else
				{
					this.BranchID =  iBranchID;
				}
			}
			else
			{
				for ( int i = 0 ; i < this.PODetails.Count ; i ++ )
				{

					// Lines without a positive purchase branch are ignored.
					if ( this.PODetails[i].PurchaseBranchID > 0 )
					{
						if ( !bInit )
						{
							iBranchID = this.PODetails[i].PurchaseBranchID;
						}

						bInit = true;

						if ( this.PODetails[i].PurchaseBranchID != iBranchID )
						{
							bMultiBranch = true;
							break;
						}
					}
				}

				// bInit records whether any P/O line had a usable branch.
				if ( bInit )
				{
					if ( bMultiBranch )
					{
						this.BranchID =  2;
					}
					else
					{
						this.BranchID =  iBranchID;
					}
				}
				else
				{
					this.BranchID =  0;

				}

			}

		}

		/// <summary>
		/// Voids the stored voucher, then saves this object's current contents as a new voucher,
		/// both in one transaction; returns the new voucher's ID.
		/// </summary>
		public int PostCorrecting( int lVoucherID, int lngPeriod, DateTime dtNewVoidDate, string sVoidNotes)
		{
			int lId = 0;
			bool bOwnTrans = false;
			CoAPVoucher oAPV = null;

			try
			{
				// Void and Save start their own transactions inside this one.
				DG.DB.Connection.BeginTrans("PostCorrecting", ref bOwnTrans);

				// Invert the voucher
				oAPV = new CoAPVoucher();
				// A separate instance does the void, so this object's edited values are not
				// touched by Void's reload.
				oAPV.Void(lVoucherID, lngPeriod, dtNewVoidDate, sVoidNotes);

				oAPV = null;

				// Resave the original voucher,
				this.ReceivablePayableID = DG.DB.Utils.Basic.IDNull;
				// The receivable payable is emptied and its IDs reset so Save builds and inserts a
				// new one.
				this.ReceivablePayable.Distributions.Clear();
				this.ReceivablePayable.Applications.Clear();
				this.ReceivablePayable.ResetIDs(true);

				// Save keeps this object's ApplyToID and VoucherNumber; a voucher number other
				// than "(Next)" is reused.
				lId = this.Save();

				DG.DB.Connection.CommitTrans("PostCorrecting", ref bOwnTrans);
			}
			finally
			{
				if ( bOwnTrans == true )
				{
					DG.DB.Connection.RollbackTrans("PostCorrecting", bOwnTrans);
				}
			}

			return lId;
		}

		/// <summary>
		/// Void a voucher.
		/// Change the IsVoid flag so that the verification is valid.
		/// </summary>
		/// <param name="lVoucherID">The VoucherID to void on</param>
		/// <param name="lngPeriod">The Period for the new voucher</param>
		/// <param name="dtVoidDate">Specifies the date that the voucher is void. IF NULL defaults to voiding doc</param>
		/// <param name="sVoidNotes">The notes attached to the void</param>
		/// <remarks>The Type_AP is used to refer to and A/P,P/O voucher</remarks>
		public void Void( int lVoucherID, int lngPeriod, DateTime dtVoidDate, string sVoidNotes)
		{

			// Set before Load and Save so PopulateReceivablePayableDistributions keeps the loaded
			// distributions.
			this.IsVoid = true;

			CoICInventorySerialized oInventorySerialized = null;

			// Reloads the voucher to be voided into this object, replacing every field.
			Load(lVoucherID);

			// Switch the type
			this.VoucherType = (this.VoucherType == "I" ? "CM" : (this.VoucherType == "CM" ? "DM" : "CM"));
			// The reversing voucher gets a new number: "I" becomes "CM", "CM" becomes "DM", and
			// "DM" becomes "CM".
			this.VoucherNumber = "(Next)";

			// Links the reversal to the original, so Save's apply-to step reduces the original's
			// open amount.
			this.ApplyToID = lVoucherID;

			// Invert the amounts
			this.Amount = -this.Amount;
			// Due and AdjTotal start at zero; Save then sets Due from the receivable payable's
			// open amount because ApplyToID is set.
			this.Due = 0;
			this.AdjTotal = 0;

			// With a void date, transaction and due dates move to it and the date period is
			// recomputed from the A/P periods.
			if ( dtVoidDate != DG.DB.Utils.Basic.DateNull )
			{
				if ( this.TransDate != dtVoidDate )
				{
					this.TransDate = dtVoidDate;
					this.DueDate = dtVoidDate;

					this.DatePeriod = DG.EA.BL.GLLibrary.GL_MakeDatePeriod(CoDBUtilities.GL_GetPeriods, CoDBUtilities.GL_GetPeriod( CoDBUtilities.GL_PERIOD_MODULE_ENUM.AP), dtVoidDate);
					this.Period = this.DatePeriod;
				}
			}

			// Zero means no period was passed: the posting period is derived from the current
			// Period.
			if ( lngPeriod == 0 )
			{
				lngPeriod = this.Period;
				lngPeriod = DG.EA.BL.GLLibrary.GL_MakePostPeriod(CoDBUtilities.GL_GetPeriod( CoDBUtilities.GL_PERIOD_MODULE_ENUM.AP ), lngPeriod);
			}

			this.Period = lngPeriod;

			// "[Void] Module-Source-Reference" is put before the description and the result is cut
			// to 255 characters.
			this.Description = String.Concat("[Void] ", this.Module, "-", this.Source, "-", this.Reference, " ", this.Description).Substring(0, Math.Min( String.Concat("[Void] ", this.Module, "-", this.Source, "-", this.Reference, " ", this.Description).Length, 255) );
			this.OnHoldCodeID = 0;
			// Header tax is negated with the amount.
			this.Tax = -this.Tax;
			//Type specific stuff
			if ( this.Type_AP )
			{
				// Set the new type
				// AP INVOICE -> AP CM Void 	- 40 to 41
				// AP DM -> AP CM Void		- 42 to 41
				// AP CM -> AP DM Void		- 41 to 42
				this.TransactionTypeID = this.TransactionTypeID == 40 ? 41 : (this.TransactionTypeID == 41 ? 42 : 41);

				// Invert the distribution amounts
				for ( int i = 0 ; i < this.APDetails.Count ; i++ )
				{
					// A/P lines and all their tax utility amounts are negated so the reversal
					// cancels the original.
					this.APDetails[i].Amount = -this.APDetails[i].Amount;

					for ( int j = 0 ; j < this.APDetails[i].TaxUtilityTaxDetailsAR.Count ; j++ )
					{
						this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).DistApplicationAmount = -this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).DistApplicationAmount;
						this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).DistTaxedAmount = -this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).DistTaxedAmount;
						this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).DistNonTaxedAmount = -this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).DistNonTaxedAmount;
						this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).Amount = -this.APDetails[i].TaxUtilityTaxDetailsAR.get_Item(j).Amount;
					}

					for ( int j = 0 ; j < this.APDetails[i].TaxUtilityTaxDetailsAP.Count ; j++ )
					{
						this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).DistApplicationAmount = -this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).DistApplicationAmount;
						this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).DistTaxedAmount = -this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).DistTaxedAmount;
						this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).DistNonTaxedAmount = -this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).DistNonTaxedAmount;
						this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).Amount = -this.APDetails[i].TaxUtilityTaxDetailsAP.get_Item(j).Amount;
					}

				}

				// Tax detail amounts and distributions are negated too.
				this.VoidTax();
			}
			else
			{

				// P/O mapping: 43 becomes 44, 44 becomes 45, and anything else becomes 44.
				this.TransactionTypeID = this.TransactionTypeID == 43 ? 44 : (this.TransactionTypeID == 44 ? 45 : 44);

				// Invert the distribution amounts
				for ( int i = 0 ; i < this.PODetails.Count ; i++ )
				{
					// Quantity, freight and amount are negated together.
					this.PODetails[i].Quantity = -this.PODetails[i].Quantity;
					this.PODetails[i].Freight = -this.PODetails[i].Freight;
					this.PODetails[i].Amount = -this.PODetails[i].Amount;

					//We do this because otherwise if we are voiding an item that was created when the account settings changes,
					//We will get an item on this invoice that will have a key that exists in the database
					//This will cause everything to crash
					this.PODetails[i].ResetItemDataToProtectInventorySubsidiaryLedger( this.PODetails[i].ItemInventoryCodeID, this.PODetails[i].ItemExpenseCodeID );

					// Non-stocked lines get their groups looked up again from branch and division.
					if ( !this.PODetails[i].Stocked )
					{
						// Set the correct intercompany account.

						//We should probably be loading this information in the barebone dataset, but I guess it is what it is
						this.PODetails[i].ReceiptBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( this.PODetails[i].ReceiptBranchID, this.PODetails[i].ReceiptDivisionID, "POVoucherDetail" );
						this.PODetails[i].PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( this.PODetails[i].PurchaseBranchID, this.PODetails[i].PurchaseDivisionID, "POVoucherDetail" );
						this.PODetails[i].AdjBalanceSheetGroupID = this.PODetails[i].ReceiptBalanceSheetGroupID;
					}

					// Each cost row is negated and its groups looked up again; adjustment follows
					// receipt.
					for ( int j = 0 ; j < this.PODetails[i].Costs.Count ; j++ )
					{
						CoPOVoucherDetailCost oCost = this.PODetails[i].Costs[j];

						//Costs
						oCost.Quantity = -oCost.Quantity;
						oCost.Amount = -oCost.Amount;
						oCost.ReceiptAmount = -oCost.ReceiptAmount;
						oCost.ReceiptBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( oCost.ReceiptBranchID, oCost.ReceiptDivisionID, "POVoucherDetailCost" );
						oCost.PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( oCost.PurchaseBranchID, oCost.PurchaseDivisionID, "POVoucherDetailCost" );
						oCost.AdjBalanceSheetGroupID = oCost.ReceiptBalanceSheetGroupID;

						// For a serialized item, warehouse, bin, stock type and purchase location
						// come from where that serial number is now in inventory, when it is
						// found.
						if ( oCost.SerialNumber.Trim().Length > 0 )
						{
							oInventorySerialized = null;
							oInventorySerialized = CoDBUtilities.cocn.IC.RetrieveInventorySerialized( oCost.ItemID, oCost.SerialNumber );

							if ( oInventorySerialized != null )
							{
								oCost.BinID = oInventorySerialized.BinID;
								oCost.WarehouseID = oInventorySerialized.WarehouseID;
								oCost.StockTypeID = oInventorySerialized.StockTypeID;
								oCost.PurchaseBranchID = oInventorySerialized.BranchID;
								oCost.PurchaseDivisionID = oInventorySerialized.DivisionID;
								oCost.PurchaseBalanceSheetGroupID = oInventorySerialized.BalanceSheetGroupID;
							}

							oInventorySerialized = null;
						}

						// International check
						if ( oCost.ReceiptBalanceSheetGroupID != oCost.PurchaseBalanceSheetGroupID )
						{
							// Receipt and purchase in different balance sheet groups need
							// intercompany accounts; the first argument tells the lookup whether
							// the receipt amount is below the cost amount.
							int iReceiptGLID, iPurchaseGLID;

							iReceiptGLID = DG.DB.Utils.Basic.IDNull;
							iPurchaseGLID = DG.DB.Utils.Basic.IDNull;

							CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts( oCost.ReceiptAmount < oCost.Amount, oCost.ReceiptBalanceSheetGroupID, oCost.PurchaseBalanceSheetGroupID, ref iReceiptGLID, ref iPurchaseGLID );
							oCost.ReceiptIntercompanyGLID = iReceiptGLID;
							oCost.PurchaseIntercompanyGLID = iPurchaseGLID;
						}
					}

				}

				VoidTax();
			}

			// Prepares the loaded receivable payable for the reversal before Save runs.
			this._objReceivablePayable.SetForVoid();

			// Save it
			bool bOwnTrans = false;
			int lngVoiding = 0;

			try
			{
				DG.DB.Connection.BeginTrans("Void", ref bOwnTrans);

				//If this is a STP voucher, and tax cycles are being used
				if (this.SubType == "STP" && DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.JOURNAL_ENTRIES, "APVoucherARTaxCycles"))
				{
					// For "STP" vouchers with tax cycles enabled and a coverage end date, each
					// distinct authority's cycle is moved back one period, the reverse of what
					// Save does for quotes.
					if (this.CoverageToDate != DG.DB.Utils.Basic.DateNull && this.Type_AP)
					{
						Dictionary<int, int> iarrAuth = new Dictionary<int, int>();

						for (int i = 0; i < this.APDetails.Count; i++)
						{
							if (!iarrAuth.ContainsValue(this.APDetails[i].TaxUtilityTaxAuthorityID))
							{
								CoShTaxAuthority nt = new CoShTaxAuthority();

								nt.Load(this.APDetails[i].TaxUtilityTaxAuthorityID);

								if (nt.TaxBillingCycleID != DG.DB.Utils.Basic.IDNull &&
									nt.TaxCycleStart != DG.DB.Utils.Basic.DateNull &&
									nt.TaxCycleEnd != DG.DB.Utils.Basic.DateNull)
								{
									CoSCBillingCycle oCycle = new CoSCBillingCycle();

									oCycle.Load(nt.TaxBillingCycleID);

									// Start becomes SubtractCycle(start), and end becomes one day
									// before the cycle after the new start.
									nt.TaxCycleStart = oCycle.SubtractCycle(nt.TaxCycleStart).Date;
									nt.TaxCycleEnd = oCycle.AddCycle(nt.TaxCycleStart).AddDays(-1).Date;

									nt.Save();
								}

								iarrAuth.Add(i, this.APDetails[i].TaxUtilityTaxAuthorityID);
							}
						}
					}
				}

				// Save runs nested in this transaction and returns the reversing voucher's ID.
				lngVoiding = this.Save();

				CoShNotesSvc oNotesSvc = new CoShNotesSvc();

				// A note is saved only when notes were given, linked to both the original and the
				// reversing voucher.
				if (!String.IsNullOrEmpty(sVoidNotes))
				{
					CoShNote oNote = new CoShNote(sVoidNotes, this.NoteID, 4, false);

					oNotesSvc.SaveNoteForAPVoucher(oNote, lVoucherID, lngVoiding);
				}

				// Set the VoidID
				this.SetVoidID(lVoucherID, lngVoiding);

				// The original is marked through its VoidID inside the same transaction.
				DG.DB.Connection.CommitTrans("Void", ref bOwnTrans);
			}
			finally
			{
				if ( bOwnTrans == true )
				{
					DG.DB.Connection.RollbackTrans("Void", bOwnTrans);
				}
			}

			// Back to normal mode so later Saves rebuild distributions.
			this.IsVoid = false;
		}

		/// <summary>
		/// Invert the tax distributions
		/// </summary>
		private void VoidTax()
		{
			// Negates every tax detail and each of its distributions; with no tax details nothing
			// changes.
			if ( this.TaxDetails != null )
			{
				// Invert the distribution amounts
				for ( int i = 0 ; i < this.TaxDetails.Count ; i++ )
				{
					this.TaxDetails[i].Amount = -this.TaxDetails[i].Amount;
					this.TaxDetails[i].Taxed = -this.TaxDetails[i].Taxed;
					this.TaxDetails[i].NonTaxed = -this.TaxDetails[i].NonTaxed;

					for ( int j = 0 ; j < this.TaxDetails[i].Distributions.Count ; j++ )
					{
						this.TaxDetails[i].Distributions.get_Item(j).Amount = -this.TaxDetails[i].Distributions.get_Item(j).Amount;
						this.TaxDetails[i].Distributions.get_Item(j).Taxed = -this.TaxDetails[i].Distributions.get_Item(j).Taxed;
						this.TaxDetails[i].Distributions.get_Item(j).NonTaxed = -this.TaxDetails[i].Distributions.get_Item(j).NonTaxed;
					}
				}
			}
		}

		/// <summary>
		/// Set the voided id for a voucher
		/// </summary>
		/// <param name="lngVoidedID">Id of voided voucher (Original)</param>
		/// <param name="lngVoidingID">id of voiding voucher (Reversing)</param>
		private void SetVoidID( int lngVoidedID, int lngVoidingID)
		{
			// Points the original's VoidID at the reversing voucher and clears its hold code.
			SQLStatement oSt = null;

			oSt = new SQLStatement();

			oSt.Reset("APVouchers");
			oSt.addInt("VoidID", lngVoidingID);
			oSt.addPreparedString("OnHoldCodeID", "NULL");
			oSt.addString("UpdatorID", Common.AppUserName);
			oSt.addPreparedString("LastUpdate", "GETDATE()");
			// The VoidID IS NULL condition means a voucher already voided is not pointed at a
			// second reversal.
			oSt.Where.Append("VoidID IS NULL AND VoucherID = [@VoucherID]");
			oSt.Where.addInt("@VoucherID", lngVoidedID);

			Connection.ExecuteStatement(oSt, SQLStatement.StatementType.UPDATE);

			oSt = null;
		}

		/// <summary>
		/// Popualates the costs for items/submaterials that need this
		/// </summary>
		public void PopulateCosts()
		{
			// Line amount is quantity times price times one minus discount, plus freight, rounded.
			// For example, 4 at 12.50 with 0.1 discount and 2.00 freight gives 45.00 + 2.00 =
			// 47.00.
			CoPOVoucherDetail oPOD = null;
			for ( int i = 0 ; i < this.PODetails.Count ; i++ )
			{
				oPOD = this.PODetails[i];

				// Populate the amount for costing purposes.
				oPOD.Amount = Numeric.RoundCurrency(( oPOD.Quantity * oPOD.Price * ( 1 - oPOD.Discount ) ) + oPOD.Freight);

				// Only receipt-based lines load cost rows; the rest keep whatever costs they had.
				if ( oPOD.ReceiptID > 0 )
				{
					oPOD.LoadCostFromReceipts();
				}

				oPOD = null;
			}
		}

		/// <summary>
		/// Gets the voucherid given a string representation of the vouchernumber
		/// </summary>
		/// <param name="sVoucherNumber">Valid Voucher number</param>
		/// <returns>The voucher id</returns>

		public static int GetIDForNumber(string sVoucherNumber)
		{
			// Looks the number up across all voucher types; the first returned row's ID is used,
			// and IDNull is returned when none match.
			SQLString oSQL;
			Results oRes = null;

			try
			{
				oSQL = new SQLString();
				oSQL.Append(" SELECT VoucherID " +
					" FROM APVouchers " +
					" WHERE VoucherNumber = [@VoucherNumber]");
				oSQL.addString("@VoucherNumber", sVoucherNumber);

				// The finally block closes the results on both return paths.
				if (Connection.ExecuteSQLStringWithRs(oSQL, out oRes))
				{
					return oRes.FieldValueID("VoucherID");
				}
				else
				{
					return IDNull;
				}
			}
			finally
			{
				Connection.CloseResults(oRes);
			}
		}

		/// <summary>
		/// Load Detials from a POOrder
		/// </summary>
		/// <param name="iPOID">An ID for the purchased order object</param>
		/// <param name="strType">The type-needed to make sure correct value signs</param>
		/// <param name="sDescription">A description from the PO</param>
		public void LoadDetailsByPOID(int iPOID, string strType, ref string sDescription)
		{
			// PO-based load without receipt costs; the found term is discarded.
			int iTermID = IDNull;
			this.LoadDetails(IDNull, iPOID, strType, ref sDescription, ref iTermID);
		}

		/// <summary>
		/// Load Details for a voucher using a ReceiptId
		/// </summary>
		/// <param name="iReceiptID">ID for the receipt object</param>
		/// <param name="strType">The type - needed to make sure correct value signs</param>
		/// <param name="sDescription">A description from the receipt</param>
		/// <param name="iTermID">ID for the term object</param>
		public void LoadDetailsByReceiptID(int iReceiptID, string strType, ref string sDescription, ref int iTermID)
		{
			// Receipt-based load that also returns the first term found and fills costs from the
			// receipts.
			LoadDetails( iReceiptID, IDNull, strType, ref sDescription, ref iTermID );

			this.PopulateCosts();
		}

		/// <summary>
		/// Load details for a voucher from a ReceiptID
		/// </summary>
		/// <param name="iReceiptID">ID for the receipt</param>
		/// <param name="strType"></param>
		/// <param name="sDescription"></param>
		public void LoadDetailsByReceiptID(int iReceiptID, string strType, ref string sDescription)
		{
			// Same load without filling costs.
			int iTermID = IDNull;
			this.LoadDetails( iReceiptID, IDNull, strType, ref sDescription, ref iTermID );
		}

		/// <summary>
		/// Builds P/O lines from receipt lines that still have an unvouchered quantity, for one
		/// receipt or one PO. It adds receipt descriptions to sDescription and may set VendorID and
		/// iTermID.
		/// </summary>
		private void LoadDetails(int iReceiptID, int iPOID, string strType, ref string sDescription, ref int iTermID)
		{
			SQLString oSQL = null;
			Results oRes = null;
			int iBranchID = IDNull;

			oSQL = new SQLString();
			// Only receipt lines where Quantity minus Vouchered is non-zero are returned.
			oSQL.Append("SELECT pord.*" +
				", por.ReceiptNumber" +
				", PORDesc = por.Description" +
				", i.Item" +
				", i.TaxFlag" +
				", i.TaxFlagID" +
				", i.Serialized" +
				", ItemDesc = i.Description" +
				", i.InventoryCodeID" +
				", i.ExpenseCodeID" +
				", mfg.MfgNumber [VendorMfgNumber]" +
				", po.POID" +
				", PONumber = po.PONumber" +
				", POBranchID = po.BranchID" +
				", por.VendorID" +
				", po.TermID " +
				"FROM POReceipts por" +
				"     INNER JOIN POReceiptDetails pord ON por.ReceiptID = pord.ReceiptID " +
				"     INNER JOIN ICItems i ON i.ItemID = pord.ItemID " +
				"     LEFT JOIN ICItemVendors mfg ON mfg.ItemID = i.ItemID AND mfg.VendorID = por.VendorID " +
				"     LEFT JOIN POOrders po ON po.POID = pord.POID " +
				"WHERE pord.Quantity - pord.Vouchered <> 0 ");

			// A receipt ID wins; iPOID is used only when no receipt is given.
			if ( iReceiptID != DG.DB.Utils.Basic.IDNull )
			{
				oSQL.Append("AND por.ReceiptID = [@ReceiptID] ");
				oSQL.addInt("@ReceiptID", iReceiptID);
			}
			else
			{
				oSQL.Append("AND pord.POID = [@POID] ");
				oSQL.addInt("@POID", iPOID);
			}

			oSQL.Append(" ORDER BY por.ReceiptID, pord.DetailID");

			// Tracks the last receipt description so consecutive lines from one receipt add it
			// once.
			string sLastPORDesc = "";

			if (Connection.ExecuteSQLStringWithRs(oSQL, out oRes))
			{
				while (oRes.HasMoreRecords())
				{
					// The first row's vendor fills VendorID only when none was set.
					if (this.VendorID == IDNull)
					{
						this.VendorID = oRes.FieldValueInt("VendorID");
					}

					// Each new receipt description is added with ", " and cut so sDescription
					// stays within 255 characters. For example, at length 250 an 8-character piece
					// is cut to 5.
					string sReceiptDesc = ( oRes.FieldValueString("PORDesc").Trim() == sLastPORDesc ) ? "" : oRes.FieldValueString("PORDesc").Trim() + ", ";

					//truncate the length of the string in order to not cause an overflow
					sReceiptDesc = sReceiptDesc.Substring(0, Math.Min( 255 - sDescription.Length, sReceiptDesc.Length) );

					//Concatenate the receipts together and do not allow the string to be to long.
					sDescription += sReceiptDesc;

					sLastPORDesc = oRes.FieldValueString("PORDesc").Trim();

					// The first non-null PO term wins when no term was passed in.
					if ( oRes.NZFieldValueInt("TermID") != IDNull && iTermID == IDNull )
					{
						iTermID = oRes.NZFieldValueInt("TermID");
					}

					CoPOVoucherDetail oPOD = this.CreatePOVoucherDetail();

					oPOD.ReceiptID = oRes.FieldValueID("ReceiptID");
					oPOD.ReceiptDetailID = oRes.FieldValueID("DetailID");
					oPOD.ReceiptNumber = oRes.FieldValueString("ReceiptNumber");
					oPOD.ItemID = oRes.FieldValueID("ItemID");
					oPOD.Item = oRes.FieldValueString("Item");
					oPOD.ItemDesc = oRes.FieldValueString("ItemDesc");
					oPOD.Serialized = oRes.FieldValueBool("Serialized");
					oPOD.SerialNumber = oRes.FieldValueString("SerialNumber");
					oPOD.Description = oRes.FieldValueString("Description");
					oPOD.ItemMfgNumber = oRes.NZFieldValueString("VendorMfgNumber");
					// Quantity to voucher is what is still unvouchered, while OrigReceiptQty keeps
					// the full received quantity.
					oPOD.Quantity = oRes.FieldValueDouble("Quantity") - oRes.FieldValueDouble("Vouchered");
					oPOD.OrigQty = oRes.FieldValueDouble("Quantity") - oRes.FieldValueDouble("Vouchered");
					oPOD.OrigReceiptQty = oRes.FieldValueDouble("Quantity");
					oPOD.UM = oRes.FieldValueString("UM");
					oPOD.ConvFactor = oRes.FieldValueDouble("ConvFactor");
					oPOD.Price = oRes.FieldValueCurrency("Price");
					oPOD.Discount = oRes.NZFieldValueDouble("Discount");
					// Freight is negated for credit memos.
					oPOD.Freight = DG.DB.currency.ConvertTo(strType == "CM" ? -oRes.FieldValueDouble("Freight") : oRes.FieldValue("Freight"));
					oPOD.Amount = oRes.NZFieldValueCurrency("Amount");
					oPOD.Stocked = oRes.FieldValueBool("Stocked");
					oPOD.PurchaseGLID = oRes.FieldValueID("PurchaseGLID");
					oPOD.PurchaseDeptID = oRes.NZFieldValueID("PurchaseDeptID");
					oPOD.PurchaseBranchID = oRes.NZFieldValueID("PurchaseBranchID");
					oPOD.AdjGLID = oRes.NZFieldValueID("AdjGLID");
					oPOD.AdjDeptID = oRes.NZFieldValueID("AdjDeptID");
					oPOD.AdjBranchID = oRes.NZFieldValueID("AdjBranchID");
					oPOD.ReceiptGLID = oRes.FieldValueID("GLID");
					oPOD.ReceiptDeptID = oRes.NZFieldValueID("DeptID");
					oPOD.POID = oRes.NZFieldValueID("POID");
					oPOD.PODetailID = oRes.NZFieldValueID("PODetailID");
					oPOD.LineNumber = oRes.NZFieldValueString("LineNumber");
					oPOD.ParentKitID = oRes.NZFieldValueInt("ParentKitID");
					oPOD.DisplayPrice = oRes.FieldValueCurrency("DisplayPrice");
					oPOD.KitComponentQuantity = oRes.NZFieldValueDouble("KitComponentQuantity");
					oPOD.KitComponentWeighting = oRes.NZFieldValueDouble("KitComponentWeighting");
					oPOD.TrackKitDiscount = oRes.FieldValueBool("TrackKitDiscount");
					oPOD.TaxFlagID = oRes.NZFieldValueInt("TaxFlagID");
					oPOD.TaxFlag = oRes.FieldValueInt("TaxFlag");
					// Lines take taxability from the header.
					oPOD.Taxable = this.Taxable;

					oPOD.POBranchID = oRes.NZFieldValueInt("POBranchID");

					// A line without a PO branch takes the last PO branch seen on an earlier row.
					if ( oPOD.POBranchID != DG.DB.Utils.Basic.IDNull )
					{
						iBranchID = oPOD.POBranchID;
					}
					else
					{
						oPOD.POBranchID = iBranchID;
					}
					oPOD.PONumber = oRes.NZFieldValueString("PONumber");
					oPOD.UpdateVendorCost = oRes.FieldValueBool("UpdateVendorCost");

					// With the registry option on, freight is always excluded from the term
					// discount, and the item is excluded when its tax flag equals the bit of the
					// default freight tax flag.
					if (DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.AP_DEFAULT, "ExcludeFreightFromTermsDiscount"))
					{
						oPOD.ExcludeItemFromTermsDisc = (oRes.FieldValueInt("TaxFlag") == CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.AP_DEFAULT, "DefaultTaxFlagFreight")));
						oPOD.ExcludeFreightFromTermsDisc = true;
					}
					else
					{
						oPOD.ExcludeItemFromTermsDisc = false;
						oPOD.ExcludeFreightFromTermsDisc = false;
					}

					// The receipt branch is the receipt line's own BranchID column.
					oPOD.ReceiptBranchID = oRes.NZFieldValueInt("BranchID");					// Branch of Receipt
					oPOD.ReceiptDivisionID = oRes.NZFieldValueInt("DivisionID");
					oPOD.PurchaseBranchID = oRes.NZFieldValueInt("PurchaseBranchID");
					oPOD.PurchaseDivisionID = oRes.NZFieldValueInt("PurchaseDivisionID");
					oPOD.AdjBranchID = oRes.NZFieldValueInt("AdjBranchID");
					oPOD.AdjDivisionID = oRes.NZFieldValueInt("AdjDivisionID");

					// Item data is reset from the item's inventory and expense codes before groups
					// are looked up.
					oPOD.ResetItemDataToProtectInventorySubsidiaryLedger( oRes.NZFieldValueInt("InventoryCodeID") , oRes.NZFieldValueInt("ExpenseCodeID") );

					// Non-stocked lines get receipt and purchase groups now; adjustment copies
					// receipt.
					if ( oPOD.Stocked == false )
					{
						//Need to figure values out
						oPOD.ReceiptBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( oPOD.ReceiptBranchID , oPOD.ReceiptDivisionID , "POVoucherDetail" );
						oPOD.PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow( oPOD.PurchaseBranchID , oPOD.PurchaseDivisionID , "POVoucherDetail" );
						oPOD.AdjBalanceSheetGroupID = oPOD.ReceiptBalanceSheetGroupID;
					}

					this.PODetails.Add(oPOD);
					oPOD = null;
					oRes.MoveNext();
				}

				// Kit lines collect their components by ParentKitID, as in Load.
				for ( int iPOCount = 0 ; iPOCount < this.PODetails.Count ; iPOCount++ )
				{
					if ( this.PODetails[iPOCount].IsItemAKit )
					{
						for ( int iCompCount = 0 ; iCompCount < this.PODetails.Count ; iCompCount++ )
						{
							if ( this.PODetails[iCompCount].ParentKitID == this.PODetails[iPOCount].PODetailID )
							{
								this.PODetails[iCompCount].KitParent = this.PODetails[iPOCount];
								this.PODetails[iPOCount].KitComponents.Add(this.PODetails[iCompCount]);
							}
						}
					}
				}
			}
			Connection.CloseResults(oRes);
			oSQL = null;
		}

		/// <summary>
		/// Adds a single PO Voucher Detail to the voucher. Used in conjunction with a receipt
		/// </summary>
		/// <param name="iItemID">ID of the item</param>
		/// <param name="sDescription">Description of the voucher detail</param>
		/// <param name="dblQuantity">How many</param>
		/// <param name="cPrice">The price per unit</param>
		/// <param name="iPurchaseGLID">The purchase General Ledger ID</param>
		/// <param name="iPurchaseDeptID">The purchase department</param>

		public void AddNonStockDetail(int iItemID, string sDescription, double dblQuantity,
			currency cPrice, int iPurchaseGLID, int iPurchaseDeptID, int iPurchaseBranchID, double discount = 0)
		{

			// Appends a non-stocked line with no receipt. Missing account and department come from
			// the item's expense code, and branch, division and group are the same on the
			// purchase, receipt and adjustment sides.
			CoPOVoucherDetail oPOD = this.CreatePOVoucherDetail();

			oPOD.ReceiptID = DG.DB.Utils.Basic.IDNull;
			oPOD.ReceiptDetailID = DG.DB.Utils.Basic.IDNull;
			oPOD.ItemID = iItemID;
			oPOD.Serialized = false;
			oPOD.SerialNumber = "";
			oPOD.Description = sDescription;
			oPOD.Quantity = dblQuantity;
			oPOD.UM = "";
			oPOD.ConvFactor = 1;
			oPOD.Price = cPrice;
			oPOD.Discount = discount;
			oPOD.Freight = 0;
			oPOD.Stocked = false;
			// IDNull means take the expense account of the item's expense code.
			if ( iPurchaseGLID == IDNull )
			{
				oPOD.PurchaseGLID = DG.DB.Connection.GetSingleDBValueNZInt("ie.ExpenseGLID", "ICExpenseCodes ie INNER JOIN ICItems i ON i.ExpenseCodeID = ie.ExpenseCodeID ", "i.ItemID = " + iItemID);
			}
			else
			{
				oPOD.PurchaseGLID = iPurchaseGLID;
			}

			// Same fallback for the department.
			if ( iPurchaseDeptID == IDNull )
			{
				oPOD.PurchaseDeptID = DG.DB.Connection.GetSingleDBValueNZInt("ie.ExpenseDeptID", "ICExpenseCodes ie INNER JOIN ICItems i ON i.ExpenseCodeID = ie.ExpenseCodeID ", "i.ItemID = " + iItemID);
			}
			else
			{
				oPOD.PurchaseDeptID = iPurchaseDeptID;
			}

			// Branch - other lines have values, use the header branch
			if ( iPurchaseBranchID == IDNull )
			{
				// If any existing line has a PO branch, the header branch is used.
				for ( int i = 0; i < this.PODetails.Count ; i ++ )
				{
					if ( this.PODetails[i].POBranchID != DG.DB.Utils.Basic.IDNull )
					{
						oPOD.PurchaseBranchID = this.BranchID;
						break;
					}
				}

				// still not defined
				if ( oPOD.PurchaseBranchID == DG.DB.Utils.Basic.IDNull )
				{
					// Otherwise the default branch is used.
					oPOD.PurchaseBranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;
				}
			}
			else
			{
				oPOD.PurchaseBranchID = iPurchaseBranchID;
			}

			// The division is always the main division, and the group is looked up from branch and
			// division.
			oPOD.PurchaseDivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
			oPOD.PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oPOD.PurchaseBranchID, oPOD.PurchaseDivisionID , "POReceiptOrderEdit" );

			// Receipt and adjustment sides copy the purchase side, and their GL accounts and
			// departments are left empty.
			oPOD.ReceiptBranchID = oPOD.PurchaseBranchID;
			oPOD.ReceiptDivisionID = oPOD.PurchaseDivisionID;
			oPOD.ReceiptBalanceSheetGroupID = oPOD.PurchaseBalanceSheetGroupID;

			oPOD.AdjBranchID = oPOD.PurchaseBranchID;
			oPOD.AdjDivisionID = oPOD.PurchaseDivisionID;
			oPOD.AdjBalanceSheetGroupID = oPOD.PurchaseBalanceSheetGroupID;
			oPOD.AdjGLID = DG.DB.Utils.Basic.IDNull;
			oPOD.AdjDeptID = DG.DB.Utils.Basic.IDNull;
			oPOD.ReceiptGLID = DG.DB.Utils.Basic.IDNull;
			oPOD.ReceiptDeptID = DG.DB.Utils.Basic.IDNull;

			// The item is kept in the term discount base; the freight flag is not set here.
			oPOD.ExcludeItemFromTermsDisc = false;

			// Tax flag and flag ID are read from the item.
			oPOD.TaxFlagID = DG.DB.Connection.GetSingleDBValueInt("TaxFlagID", "ICItems", "ItemID = " + iItemID);
			oPOD.TaxFlag = DG.DB.Connection.GetSingleDBValueInt("TaxFlag", "ICItems", "ItemID = " + iItemID);

			PODetails.Add(oPOD);
		}

		/// <summary>
		/// Gets the largest detail seqence number attached to this and increments it by one
		/// </summary>
		/// <returns>The next detail sequence number to be used in an invoice</returns>
		public string GetNextLineNumber()
		{
			// Returns one more than the largest whole-number line number. For example, "1", "2",
			// "2.1" and "5" give "6", and no usable numbers give "1".
			int iDetailSeq = 0;

			for ( int iCount = 0 ; iCount < PODetails.Count ; iCount++)
			{
				// Numbers containing a dot are sub-lines and are skipped; any other non-empty
				// value must parse as an integer.
				if ( !String.IsNullOrEmpty( PODetails[iCount].LineNumber ) && PODetails[iCount].LineNumber.Contains(".") == false )
				{
					int iCurrSeq = System.Convert.ToInt32( PODetails[iCount].LineNumber );

					iDetailSeq = Math.Max(iDetailSeq, iCurrSeq);
				}
			}

			//Lets assume that the detail sequences will start at 1 for a set
			iDetailSeq++;

			// Returned as text to match the LineNumber field.
			return(iDetailSeq.ToString());
		}

		/// <summary>
		/// Validate to make sure the kits and components to be invoiced are being invoiced together
		/// </summary>
		/// <param name="sMsg">value for message to be displayed</param>
		/// <returns></returns>
		public bool ValidateKitsInvoiceTogether( ref string sMsg)
		{
			// Compares kits on this voucher with kits on their orders. Each order component must
			// appear in the voucher kit with the same ratio, and each missing or mismatched
			// component adds a line to sMsg and makes the result false.
			bool bValid = true;
			Dictionary<int, Dictionary<int, POKitParentItem>> PODicKits = GetVoucherKits();
			Dictionary<int, Dictionary<int, POKitParentItem>> KitDic = GetPOKits();
			POKitParentItem oPOKit = null;
			POKitParentItem oKit = null;
			POKitComponent oKitComp = null;

			// Voucher kits grouped by PO, then by parent PO detail ID.
			foreach ( KeyValuePair<int, Dictionary<int, POKitParentItem>> objPOs in PODicKits )
			{
				foreach ( KeyValuePair<int, POKitParentItem> objKit in objPOs.Value )
				{
					oPOKit = objKit.Value;
					// The order kit is looked up by the voucher kit's PO and detail ID.
					oKit = KitDic[oPOKit.POID][oPOKit.DetailID];
					bool bMatchFound = true;

					foreach ( KeyValuePair<int, POKitComponent> objComponent in oKit.Components )
					{
						bMatchFound = false;
						oKitComp = objComponent.Value;

						// Ratios must be exactly equal; a component only on the voucher is not
						// reported.
						if ( oPOKit.Components.ContainsKey(oKitComp.DetailID) && oPOKit.Components[oKitComp.DetailID].Ratio == oKitComp.Ratio )
						{
							bMatchFound = true;
						}
						else if ( !bMatchFound )
						{
							// Messages accumulate, so several kits and components can be reported
							// in one call.
							bValid = false;
							sMsg = sMsg + "PO Number: " + oKit.PONumber + ", Kit Item: " + oKit.Item + "-" + oKit.Description + ", Component: " + oKitComp.Item + "-" + oKitComp.Description + "\n";
						}
					}
				}
			}
			return ( bValid );
		}

		#region POKitValidation
		/// <summary>
		/// Get Voucher Kits in a Dictionary
		/// </summary>
		/// <returns></returns>
		private Dictionary<int, Dictionary<int, POKitParentItem>> GetVoucherKits()
		{
			// Groups voucher lines as PO ID to parent PO detail ID to kit, adding up quantities of
			// repeated lines.
			Dictionary<int, Dictionary<int, POKitParentItem>> KitDic = new Dictionary<int, Dictionary<int, POKitParentItem>>();
			Dictionary<int, POKitParentItem> oPODic = null;
			CoPOVoucherDetail oPOVoucherDetail = null;

			for ( int iPOVD = 0 ; iPOVD < PODetails.Count ; iPOVD++ )
			{
				oPOVoucherDetail = PODetails[iPOVD];

				if ( oPOVoucherDetail.IsItemAKit )
				{
					// A kit line creates its parent entry, or adds its quantity to an existing
					// one.
					if ( !KitDic.ContainsKey(oPOVoucherDetail.POID) )
					{
						oPODic = new Dictionary<int, POKitParentItem>();
						oPODic.Add(oPOVoucherDetail.PODetailID, new POKitParentItem(oPOVoucherDetail));
						KitDic.Add(oPOVoucherDetail.POID, oPODic);
					}
					else if ( !KitDic[oPOVoucherDetail.POID].ContainsKey(oPOVoucherDetail.PODetailID) )
					{
						KitDic[oPOVoucherDetail.POID].Add(oPOVoucherDetail.PODetailID, new POKitParentItem(oPOVoucherDetail));
					}
					else
					{
						// AddQuantity also recomputes the ratios of components already attached.
						KitDic[oPOVoucherDetail.POID][oPOVoucherDetail.PODetailID].AddQuantity(oPOVoucherDetail.Quantity);
					}

					// A parent first created by a component has no item yet; the kit line fills in
					// its details and quantity.
					if ( KitDic[oPOVoucherDetail.POID][oPOVoucherDetail.PODetailID].Item.Length == 0 )
					{
						KitDic[oPOVoucherDetail.POID][oPOVoucherDetail.PODetailID].SetDetails(oPOVoucherDetail.POID, oPOVoucherDetail.PONumber, oPOVoucherDetail.Item, oPOVoucherDetail.Description, oPOVoucherDetail.Quantity, oPOVoucherDetail.PODetailID);
					}
				}
				else if ( oPOVoucherDetail.IsItemAKitComponent || oPOVoucherDetail.ParentKitID > IDNull )
				{
					// A component line creates a bare parent entry if its kit has not been seen.
					if ( !KitDic.ContainsKey(oPOVoucherDetail.POID) )
					{
						oPODic = new Dictionary<int, POKitParentItem>();
						oPODic.Add(oPOVoucherDetail.ParentKitID, new POKitParentItem(oPOVoucherDetail.POID, oPOVoucherDetail.PONumber, oPOVoucherDetail.ParentKitID));
						KitDic.Add(oPOVoucherDetail.POID, oPODic);
					}
					else if ( !KitDic[oPOVoucherDetail.POID].ContainsKey(oPOVoucherDetail.ParentKitID) )
					{
						KitDic[oPOVoucherDetail.POID].Add(oPOVoucherDetail.ParentKitID, new POKitParentItem(oPOVoucherDetail.POID, oPOVoucherDetail.PONumber, oPOVoucherDetail.ParentKitID));
					}

					// Components are keyed by PO detail ID; repeats add quantity and recompute the
					// ratio.
					if ( !KitDic[oPOVoucherDetail.POID][oPOVoucherDetail.ParentKitID].Components.ContainsKey(oPOVoucherDetail.PODetailID) )
					{
						KitDic[oPOVoucherDetail.POID][oPOVoucherDetail.ParentKitID].Components.Add(oPOVoucherDetail.PODetailID, new POKitComponent(oPOVoucherDetail, oPOVoucherDetail.Item, KitDic[oPOVoucherDetail.POID][oPOVoucherDetail.ParentKitID]));
					}
					else
					{
						KitDic[oPOVoucherDetail.POID][oPOVoucherDetail.ParentKitID].Components[oPOVoucherDetail.PODetailID].AddQuantity(oPOVoucherDetail.Quantity);
					}
				}
			}
			return ( KitDic );
		}

		/// <summary>
		/// Get the purchase order kits in a dictionary
		/// </summary>
		/// <returns>dictorionary</returns>
		private Dictionary<int, Dictionary<int, POKitParentItem>> GetPOKits()
		{
			// Loads each PO that has kit-related voucher lines and keeps only its kit lines with
			// their components.
			Dictionary<int, Dictionary<int, POKitParentItem>> KitDic = new Dictionary<int, Dictionary<int, POKitParentItem>>();
			Dictionary<int, POKitParentItem> oPODic = null;

			CoPOVoucherDetail oPOVoucherDetail = null;

			for ( int iPOVD = 0 ; iPOVD < PODetails.Count ; iPOVD++ )
			{
				oPOVoucherDetail = PODetails[iPOVD];

				// Only kit lines, components, or lines with a ParentKitID need their order loaded.
				if ( oPOVoucherDetail.IsItemAKit || oPOVoucherDetail.IsItemAKitComponent || oPOVoucherDetail.ParentKitID != IDNull )
				{
					if ( !KitDic.ContainsKey(oPOVoucherDetail.POID) )
					{
						oPODic = new Dictionary<int, POKitParentItem>();
						CoPOOrder oPOOrder = new CoPOOrder();
						// The order is loaded on the first line for its PO; an order with no kits
						// is not stored, so a later line for that PO loads it again.
						oPOOrder.Load(oPOVoucherDetail.POID);
						for ( int iPOOD = 0 ; iPOOD < oPOOrder.Details.Count ; iPOOD++ )
						{
							// Each kit line on the order becomes a parent, with components taken
							// from the same order.
							if ( oPOOrder.Details[iPOOD].IsItemAKit )
							{
								oPODic.Add(oPOOrder.Details[iPOOD].DetailID, new POKitParentItem(oPOOrder, iPOOD));

							}
						}
						if ( oPODic.Count > 0 )
						{
							KitDic.Add(oPOVoucherDetail.POID, oPODic);
						}

						oPODic = null;
					}
				}
			}
			return ( KitDic );

		}

		/// <summary>
		/// A kit parent and its components, keyed by PO detail ID, built either from voucher lines
		/// or from the order.
		/// </summary>
		private class POKitParentItem
		{
			internal int POID = 0;
			internal string PONumber = "";
			internal string Item = "";
			internal string Description = "";
			internal int DetailID = 0;
			internal double Quantity = 0.0;
			/// <summary>
			/// Components keyed by PO detail ID; each holds its quantity relative to this parent.
			/// </summary>
			internal Dictionary<int, POKitComponent> Components = new Dictionary<int, POKitComponent>();

			internal POKitParentItem()
			{
			}

			/// <summary>
			/// Bare parent created from a component before its kit line is seen; Item stays empty
			/// until SetDetails.
			/// </summary>
			internal POKitParentItem(int iPOID, string sPONumber, int iParentKitID)
			{
				this.POID = iPOID;
				this.PONumber = sPONumber;
				this.DetailID = iParentKitID;

			}

			/// <summary>
			/// Built from a voucher kit line; DetailID is the PO detail ID so it lines up with the
			/// order side.
			/// </summary>
			internal POKitParentItem(CoPOVoucherDetail pod)
			{
				this.POID = pod.POID;
				this.PONumber = pod.PONumber;
				this.Item = pod.Item;
				this.Description = pod.Description;
				this.Quantity = pod.Quantity - pod.Canceled;
				this.DetailID = pod.PODetailID;
			}

			/// <summary>
			/// Built from an order kit line; components are the order lines that point to it.
			/// </summary>
			internal POKitParentItem(CoPOOrder po, int PODetailIndex)
			{
				CoPOOrderDetail pod = po.Details[PODetailIndex];
				this.POID = po.POID;
				this.PONumber = po.PONumber;
				this.Item = pod.Item;
				this.Description = pod.Description;
				this.Quantity = pod.Quantity - pod.Canceled;
				this.DetailID = pod.DetailID;
				for ( int iPODCount = 0 ; iPODCount < po.Details.Count ; iPODCount++ )
				{
					if ( po.Details[iPODCount].IsItemAKitComponent && po.Details[iPODCount].ParentKitID == pod.DetailID )
					{
						Components.Add(po.Details[iPODCount].DetailID, new POKitComponent(po.Details[iPODCount], po.Details[iPODCount].Item, this));
					}
				}
			}

			/// <summary>
			/// Fills a bare parent once its kit line arrives, overwriting the quantity.
			/// </summary>
			internal void SetDetails(int iPOID, string sPONumber, string sItem, string sDescription, double dQuantity, int iDetailID)
			{
				this.POID = iPOID;
				this.PONumber = sPONumber;
				this.Item = sItem;
				this.Description = sDescription;
				this.Quantity = dQuantity;
				this.DetailID = iDetailID;

			}

			/// <summary>
			/// Adds quantity and recomputes each component's ratio; a zero denominator sets the
			/// ratio to 0.
			/// </summary>
			internal void AddQuantity(double QtyToAdd)
			{
				this.Quantity += QtyToAdd;
				foreach ( KeyValuePair<int, POKitComponent> kvp in this.Components )
				{
					POKitComponent oPOKitComp = kvp.Value;
					// Ratio is component quantity over parent quantity times component-per-kit.
					// For example, 6 over 2 times 3 gives 1.
					if ( Quantity * oPOKitComp.KitComponentQuantity != 0 )
					{
						oPOKitComp.Ratio = oPOKitComp.Quantity / ( Quantity * oPOKitComp.KitComponentQuantity );
					}
					else
					{
						oPOKitComp.Ratio = 0;
					}
				}
			}

			internal double GetSerializedQty(POKitComponent comp)
			{
				double iRetQty = 0;

				for ( int i = 0 ; i < this.Components.Count ; i++ )
				{
					if ( this.Components[i].Parent == comp.Parent && this.Components[i] != comp )
					{
						iRetQty += 1;
					}
				}
				return(iRetQty);
			}
		}

		/// <summary>
		/// One kit component with its quantity and its ratio to the parent.
		/// </summary>
		private class POKitComponent
		{
			internal double Quantity = 0.0;
			internal double KitComponentQuantity = 0.0;
			internal int DetailID = 0;
			internal string Item = "";
			internal string Description = "";
			internal string SerialNumber = "";
			/// <summary>
			/// Compared exactly in ValidateKitsInvoiceTogether, so voucher and order ratios must
			/// match to the last digit.
			/// </summary>
			internal double Ratio = 0.0;
			internal bool Serialized = false;
			internal POKitParentItem Parent = null;

			/// <summary>
			/// Quantity is net of cancellations; the ratio is set only when parent quantity times
			/// component-per-kit is non-zero.
			/// </summary>
			internal POKitComponent(CoItemDetailBase pod, string sItem, POKitParentItem oParent)
			{
				this.Item = sItem;
				this.Description = pod.Description;
				this.Serialized = pod.Item_obj.Serialized;
				this.SerialNumber = pod.SerialNumber;
				this.Parent = oParent;
				this.Quantity = pod.Quantity - pod.Canceled;
				this.KitComponentQuantity = pod.KitComponentQuantity;
				if ( oParent.Quantity * pod.KitComponentQuantity != 0 )
				{
					this.Ratio = this.Quantity / ( oParent.Quantity * pod.KitComponentQuantity );
				}

				// Voucher lines use their PO detail ID and order lines use their own DetailID, so
				// both sides share keys.
				if ( pod is CoPOVoucherDetail )
				{
					this.DetailID = ( (CoPOVoucherDetail) pod ).PODetailID;
				}
				else
				{
					this.DetailID = pod.DetailID;
				}
			}

			/// <summary>
			/// Adds quantity and recomputes the ratio against the parent's current quantity, or
			/// sets it to 0 when the denominator is zero.
			/// </summary>
			internal void AddQuantity(double QuantityToAdd)
			{
				this.Quantity += QuantityToAdd;
				if ( Parent.Quantity * KitComponentQuantity != 0 )
				{
					this.Ratio = Quantity / ( Parent.Quantity * KitComponentQuantity );
				}
				else
				{
					this.Ratio = 0;
				}

			}
		}
		#endregion

	}
}
