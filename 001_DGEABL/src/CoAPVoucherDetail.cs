/*
 * Holds one voucher detail line as plain settable data: the general ledger account, department,
 * branch, division and balance sheet group identifiers with their numbers and names, plus links to
 * an asset, contract, equipment, item, customer, job and an invoice to apply to. Identifier and
 * date properties start at the library's null markers and strings start empty, so an untouched
 * line reads as unassigned rather than zero. The account protection object and both tax detail
 * collections are built only on first read and then reused by the same detail object.
 */
using System;
using System.Runtime.InteropServices;
namespace DG.EA.BL
{
	[ProgId( "CoAPVoucherDetail_NET.CoAPVoucherDetail" )]
	public class CoAPVoucherDetail : DG.Utils.ICoCollectable
	{
		/// <summary>
		/// Cache behind AcctProtection_GLID; it stays null until that property is first read.
		/// </summary>
		private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_GLID;
		const string ME_NAME = "CoAPVoucherDetail";
		public string Description { get; set; } = string.Empty;
		public int GLID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string AcctNumber { get; set; } = string.Empty;
		public string AcctName { get; set; } = string.Empty;
		public int DeptID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string DeptNumber { get; set; } = string.Empty;
		public string DeptName { get; set; } = string.Empty;
		public DG.DB.currency Amount { get; set; } = 0;
		public int DetailID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string BranchNumber { get; set; } = string.Empty;
		public string BranchName { get; set; } = string.Empty;
		public int DivisionID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string DivisionNumber { get; set; } = string.Empty;
		public string DivisionName { get; set; } = string.Empty;
		public int BalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string BalanceSheetGroupNumber { get; set; } = string.Empty;
		public string BalanceSheetGroupName { get; set; } = string.Empty;

		public int AssetID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int ContractID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int EquipmentID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int ItemID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int ContractDetailID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string SubLeaseNumber { get; set; } = "";
		public int CustomerID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string CustomerNumber { get; set; } = string.Empty;
		public string CustomerName { get; set; } = string.Empty;
		public string AssetNumber { get; set; } = string.Empty;
		public string ContractNumber { get; set; } = string.Empty;
		public string EquipmentNumber { get; set; } = string.Empty;
		public string Item { get; set; } = string.Empty;
		public System.DateTime CoverageFromDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public System.DateTime CoverageToDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public int ApplyToInvoiceID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string ApplyToInvoiceNumber { get; set; } = string.Empty;
		public int ContractDetailLinkFlag { get; set; } = 0;
		public bool ExcludeFromTermsDisc { get; set; } = false;
		public int JobID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string JobNumber { get; set; } = string.Empty;

		public DG.DB.currency AmountDistributed { get; set; } = 0;
		/// <summary>
		/// Starts at the invalid index marker rather than 0, which would name the first detail; the
		/// paired amount starts at zero, and the single quantity pair below follows the same rule.
		/// </summary>
		public int IndexOfLargestDistributedDetail { get; set; } = DG.Utils.Consts.INDEX_INVALID;
		public DG.DB.currency LargestDistributedDetailAmount { get; set; } = 0;
		public int IndexOfLargestSingleQuantityDistributedDetail { get; set; } = DG.Utils.Consts.INDEX_INVALID;
		public DG.DB.currency LargestSingleQuantityDistributedDetailAmount { get; set; } = 0;

		// tax utility data
		public int TaxCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public bool Taxable { get; set; }
		public int TaxFlag { get; set; }
		public int TaxFlagID { get; set; } = 1;
		public int TaxExemptCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_GLID
		{
			get
			{
				// Created and loaded on the first read only; later reads return the same instance,
				// so the load runs once per detail object.
				if( (this._objAcctProtection_GLID == null) )
				{
					this._objAcctProtection_GLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					// Loaded against the table name APVoucherDetails and the column name GLID.
					this._objAcctProtection_GLID.Load( "APVoucherDetails", "GLID" );
				}
				return (this._objAcctProtection_GLID);
			}
		}

		private DG.Utils.CoCollection<CoAPVoucherARTaxDetail> _m_colTaxUtilityARTaxDetails;
		public DG.Utils.CoCollection<CoAPVoucherARTaxDetail> TaxUtilityTaxDetailsAR
		{
			get
			{
				// A null stored through the setter is replaced here by a new empty collection, so
				// reading this property does not hand back null.
				if( this._m_colTaxUtilityARTaxDetails == null )
				{
					this._m_colTaxUtilityARTaxDetails = new DG.Utils.CoCollection<CoAPVoucherARTaxDetail>();
				}
				return ( this._m_colTaxUtilityARTaxDetails );

			}
			set
			{
				// Replaces the whole collection; assigning null only means the next read starts a
				// fresh empty one.
				this._m_colTaxUtilityARTaxDetails = value;
			}
		}

		public int TaxUtilityTaxAuthorityID { get; set; } = DG.DB.Utils.Basic.IDNull;

		private DG.Utils.CoCollection<CoAPVoucherAPTaxDetail> _m_colTaxUtilityAPTaxDetails;
		public DG.Utils.CoCollection<CoAPVoucherAPTaxDetail> TaxUtilityTaxDetailsAP
		{
			get
			{
				// Same lazy creation as the AR collection above, kept in a separate field so the
				// AP and AR tax details never mix.
				if( this._m_colTaxUtilityAPTaxDetails == null )
				{
					this._m_colTaxUtilityAPTaxDetails = new DG.Utils.CoCollection<CoAPVoucherAPTaxDetail>();
				}
				return ( this._m_colTaxUtilityAPTaxDetails );

			}
			set
			{
				this._m_colTaxUtilityAPTaxDetails = value;
			}
		}
	}
}
