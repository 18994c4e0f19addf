/*
 * Holds one invoice line of a consolidated billing: display values copied from a query row plus
 * the link between the invoice and the billing. The owning list creates it with InitData, or with
 * InitNew for a blank item, and the header's Save later calls Save with the header ID. Checked
 * says whether the invoice should stay on the billing, and the dirty flag decides whether Save
 * writes anything.
 */
using System;
using System.Data;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoARConsolidatedBillingDetail_NET.CoARConsolidatedBillingDetail")]
	public class CoARConsolidatedBillingDetail : ICoCollectable
	{
		private const string ME_NAME = "CoARConsolidatedBillingDetail";
		public string InvoiceNumber { get; set; } = "";
		public string CustomerName { get; set; } = "";
		public string TransactionType { get; set; } = "";
		public currency Total { get; set; } = (currency) 0;
		public currency Tax { get; set; } = (currency) 0;
		public currency SubTotal { get; set; } = (currency) 0;
		public currency ItemsTotal { get; set; } = (currency) 0;
		public DateTime InvoiceDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public currency Freight { get; set; } = (currency) 0;
		public currency Discount { get; set; } = (currency) 0;
		private int _lConsolidatedBillingID = DG.DB.Utils.Basic.IDNull;
		private int _lInvoiceID = DG.DB.Utils.Basic.IDNull;
		private bool _bVoid = false;
		private bool _bIsDirty = false;
		/// <summary>
		/// Set by InitNew and InitData to the list that created this detail.
		/// </summary>
		private CoARConsolidatedBillingDetails _objParent = null;

		public bool Checked { get; set; } = false;

		public int ConsolidatedBillingID
		{
			get { return _lConsolidatedBillingID; }
			set { _lConsolidatedBillingID = value; }
		}

		public int InvoiceID
		{
			get { return _lInvoiceID; }
			set { _lInvoiceID = value; }
		}

		public bool Void
		{
			get { return _bVoid; }
			set
			{
				// Any assignment marks the detail dirty, even when the value does not change.
				_bVoid = value;
				_bIsDirty = true;
			}
		}

		internal bool GetIsDirty()
		{
			return _bIsDirty;
		}

		public void SetIsDirty(bool bIsDirty)
		{
			_bIsDirty = bIsDirty;
		}

		internal void InitNew(CoARConsolidatedBillingDetails objParent)
		{
			_objParent = objParent;
			Load(null);
		}
        
		internal void InitData(CoARConsolidatedBillingDetails objParent, Results rs)
		{
			_objParent = objParent;
			Load(rs);
		}

		private void Load(Results rs)
		{
			// A null row resets the fields and returns early, so Checked and the dirty flag keep
			// their current values on that path.
			if (rs == null)
			{
				this._lConsolidatedBillingID = DG.DB.Utils.Basic.IDNull;
				this._lInvoiceID = DG.DB.Utils.Basic.IDNull;
				this._bVoid = false;
				this.InvoiceNumber = "";
				this.CustomerName = "";
				this.TransactionType = "";
				this.Total = (currency) 0;
				this.Tax = (currency) 0;
				this.SubTotal = (currency) 0;
				this.Freight = (currency) 0;
				this.Discount = (currency) 0;
				this.ItemsTotal = (currency) 0;
				return;
			}
			else
			{
				this._lConsolidatedBillingID = rs.FieldValueInt("ConsolidatedBillingID");
				this._lInvoiceID = rs.FieldValueInt("InvoiceID");
				this._bVoid = rs.FieldValueBool("Void");
				this.InvoiceNumber = rs.FieldValueString("InvoiceNumber");
				this.CustomerName = rs.FieldValueString("CustomerName");
				this.TransactionType = rs.FieldValueString("TransactionType");
				this.Total = rs.FieldValueCurrency("Total");
				this.Tax = rs.FieldValueCurrency("Tax");
				this.SubTotal = rs.FieldValueCurrency("SubTotal");
				this.InvoiceDate = rs.FieldValueDateTime("InvoiceDate");
				this.Freight = rs.FieldValueCurrency("Freight");
				this.Discount = rs.FieldValueCurrency("Discount");
				this.ItemsTotal = rs.FieldValueCurrency("ItemsTotal");
			}

			// A voided row starts unchecked, and a row whose ConsolidatedBillingID is 0 or less is
			// treated as new and dirty.
			Checked = !_bVoid;
			_bIsDirty = _lConsolidatedBillingID <= 0;
		}
        
		internal void Save(int lID)
		{
			SQLStatement ss = new SQLStatement();
			if (_bIsDirty)
			{
				ss.Reset("ARConsolidatedBillingDetails");
				ss.addString("UpdatorID", DG.Environment.Common.AppUserName);
				ss.addDateTime("LastUpdate", DG.DB.Utils.General.GetServerDate());

				// An existing link is only updated, with Void set to the opposite of Checked, so
				// unchecking a stored invoice writes Void = 1.
				if (_lConsolidatedBillingID > 0)
				{
					ss.addBool("Void", !Checked);
					ss.Where.Append("ConsolidatedBillingID = [@ConsolidatedBillingID] AND InvoiceID = [@InvoiceID]");
					ss.Where.addInt("@ConsolidatedBillingID", _lConsolidatedBillingID);
					ss.Where.addInt("@InvoiceID", _lInvoiceID);
					Connection.ExecuteStatement(ss, SQLStatement.StatementType.Update,false);
				}
				else
				{
					// A new link is inserted under lID only when checked; an unchecked new detail
					// writes nothing.
					if (this.Checked)
					{
						ss.addInt("ConsolidatedBillingID", lID);
						ss.addBool("Void", false);
						ss.addInt("InvoiceID", _lInvoiceID);
						ss.addString("CreatorID", DG.Environment.Common.AppUserName);
						ss.addDateTime("CreateDate", DG.DB.Utils.General.GetServerDate());
						Connection.ExecuteStatement(ss, SQLStatement.StatementType.Insert,false);
					}
				}
			}
		}
	}
}
