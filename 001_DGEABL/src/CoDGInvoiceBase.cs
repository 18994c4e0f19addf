/*
 * Serves as the abstract base of the sales, AR, service and AP documents in this code base,
 * sharing transaction date, branch, void flag, taxability and tax-detail fields. Setting
 * TaxDetails raises the TaxDetailsSet event. TaxCodesDistinctList returns the document's tax code
 * IDs by checking its runtime type. Subclasses supply the reference number, transaction type and
 * detail lines.
 */
using System;
using System.Linq;

using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    public abstract class CoDGInvoiceBase
    {
        /// <summary>
        /// Written by the TaxDetails setter, and read directly by TaxCodesDistinctList for AP
        /// vouchers.
        /// </summary>
        protected CoShTaxDetails _TaxDetails;

        public abstract String ReferenceNumber { get; }

        public DateTime TransDate { get; set; } = Basic.DateNull;
        public DateTime VoidTransDateOrig { get; set; } = Basic.DateNull;

        public int BranchID { get; set; }

        public int ReturnWarehouseID { get; set; }

        public bool IsVoid { get; set; }

        /// <summary>
        /// A document starts taxable and with no exemption code, IDNull.
        /// </summary>
        protected bool _bTaxable = true;
        public bool Taxable
        {
            get { return _bTaxable; }
            set { _bTaxable = value; }
        }

        protected int _iTaxExemptCodeID = Basic.IDNull;
        public int TaxExemptCodeID
        {
            get { return _iTaxExemptCodeID; }
            set { _iTaxExemptCodeID = value; }
        }

        public CoShTaxDetails TaxDetails
        {
            get
            {
                return _TaxDetails;
            }
            // The event fires on every assignment, including null or the same object again.
            set
            {
                _TaxDetails = value;
                this.OnTaxDetailsSet();
            }
        }

        /// <summary>
        /// Returns a new array on each read and never null. Single-code documents give an empty
        /// array when TaxCodeID is zero or negative, otherwise one element. The other types parse a
        /// comma-separated ID string, so "3,7" gives {3, 7} in that order. A non-numeric or empty
        /// piece such as "3,,7" makes int.Parse throw FormatException. Types not listed here get an
        /// empty array.
        /// </summary>
        public int[] TaxCodesDistinctList
        {
            get
            {
                if (this is CoSOOrder)
                {
                    if (((CoSOOrder)this).TaxCodeID <= 0)
                        return new int[0];
                    else
                        return new[] { ((CoSOOrder)this).TaxCodeID };
                }
                else if (this is CoSOQuote)
                {
                    if (((CoSOQuote)this).TaxCodeID <= 0)
                        return new int[0];
                    else
                        return new[] { ((CoSOQuote)this).TaxCodeID };
                }
                else if (this is CoARInvoice)
                {
                    string taxCodeIDs = ((CoARInvoice)this).GetTaxCodeIDString();
                    if (!string.IsNullOrEmpty(taxCodeIDs))
                        return taxCodeIDs.Split(',').Select(int.Parse).ToArray();
                    else
                        return new int[0];
                }
                else if (this is CoSCQReport)
                {
                    if (((CoSCQReport)this).TaxCodeID <= 0)
                        return new int[0];
                    else
                        return new[] { ((CoSCQReport)this).TaxCodeID };
                }
                else if (this is CoSCQBilling)
                {
                    string taxCodeIDs = ((CoSCQBilling)this).GetTaxCodeIDString();
                    if (!string.IsNullOrEmpty(taxCodeIDs))
                        return taxCodeIDs.Split(',').Select(int.Parse).ToArray();
                    else
                        return new int[0];
                }
                else if (this is CoSCBilling)
                {
                    string taxCodeIDs = ((CoSCBilling)this).GetTaxCodeIDString();
                    if (!string.IsNullOrEmpty(taxCodeIDs))
                        return taxCodeIDs.Split(',').Select(int.Parse).ToArray();
                    else
                        return new int[0];
                }
                else if (this is CoSOFulfill)
                {
                    string taxCodeIDs = ((CoSOFulfill)this).GetTaxCodeIDString();
                    if (!string.IsNullOrEmpty(taxCodeIDs))
                        return taxCodeIDs.Split(',').Select(int.Parse).ToArray();
                    else
                        return new int[0];
                }
                else if (this is CoAPVoucher)
                {
                    bool hasTaxConsumptionType = false;
                    // Requires _TaxDetails to be set for a voucher. Tax codes are returned only if
                    // at least one detail has TaxConsumptionTypeID 2; otherwise control falls to
                    // the empty array below.
                    for (int i = 0; i < this._TaxDetails.Count; i++)
                    {
                        if (this._TaxDetails[i].TaxConsumptionTypeID == 2)
                        {
                            hasTaxConsumptionType = true;
                            break;
                        }
                    }

                    if (hasTaxConsumptionType)
                    {
                        string taxCodeIDs = ((CoAPVoucher)this).GetTaxCodeIDString();
                        if (!string.IsNullOrEmpty(taxCodeIDs))
                            return taxCodeIDs.Split(',').Select(int.Parse).ToArray();
                        else
                            return new int[0];
                    }
                }
                return new int[0];
            }
        }

        public event EventHandler TaxDetailsSet;
        /// <summary>
        /// Subclasses can override this to react to new tax details. Raising is skipped when there
        /// are no subscribers.
        /// </summary>
        protected virtual void OnTaxDetailsSet()
        {
            if (TaxDetailsSet != null)
                TaxDetailsSet(this, new EventArgs());
        }

        public abstract Int32 TransactionTypeID { get; set; }

        /// <summary>
        /// Gives the base class access to the document's detail lines.
        /// </summary>
        public abstract IBaseDetails BaseDetails { get; }

    }
}
