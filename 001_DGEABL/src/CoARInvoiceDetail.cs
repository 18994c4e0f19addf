/*
 * Extends the sales item detail with GL account protection settings for the GLID, CostGLID and
 * CostAppliedGLID columns of ARInvoiceDetails. Each setting is loaded the first time its property
 * is read and then kept for the life of the object, so later reads return the same instance.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using static DG.DB.Utils.Core;
    using DG.Utils;
    using System;
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceDetail_NET.CoARInvoiceDetail")]
    public class CoARInvoiceDetail : CoSalesItemDetail, ICoCollectable
    {
        private CoGLAcctProtection _objAcctProtection_GLID;
        private CoGLAcctProtection _objAcctProtection_CostGLID;
        private CoGLAcctProtection _objAcctProtection_CostAppliedGLID;

        public override CoICDetailBins Bins
        {
            get { throw new NotImplementedException("Bins get is not implemented."); }
            set { throw new NotImplementedException("Bins set is not implemented."); }
        }

        /// <summary>
        /// Load is called only while the field is null, so the settings read on first access stay
        /// in use; a new detail object is needed to pick up changed settings.
        /// </summary>
        public CoGLAcctProtection AcctProtection_GLID
        {
            get
            {
                if (this._objAcctProtection_GLID == null)
                {
                    this._objAcctProtection_GLID = new CoGLAcctProtection();
                    this._objAcctProtection_GLID.Load("ARInvoiceDetails", "GLID");
                }
                return this._objAcctProtection_GLID;
            }
        }

        /// <summary>
        /// Same lazy pattern as AcctProtection_GLID, keyed to the CostGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_CostGLID
        {
            get
            {
                if (this._objAcctProtection_CostGLID == null)
                {
                    this._objAcctProtection_CostGLID = new CoGLAcctProtection();
                    this._objAcctProtection_CostGLID.Load("ARInvoiceDetails", "CostGLID");
                }
                return this._objAcctProtection_CostGLID;
            }
        }

        /// <summary>
        /// Same pattern again, keyed to the CostAppliedGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_CostAppliedGLID
        {
            get
            {
                if (this._objAcctProtection_CostAppliedGLID == null)
                {
                    this._objAcctProtection_CostAppliedGLID = new CoGLAcctProtection();
                    this._objAcctProtection_CostAppliedGLID.Load("ARInvoiceDetails", "CostAppliedGLID");
                }
                return this._objAcctProtection_CostAppliedGLID;
            }
        }
    }
}
