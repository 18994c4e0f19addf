/*
 * Holds overage distribution lines, each giving a billing GL account and department, their display
 * numbers and names, a description and a share, in a lazily created collection. Each line loads
 * and caches its own account protection settings for the BillingGLID column of
 * SCContractCodeOverages.
 */
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;
using DG.Utils;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCContractCodeOverage_NET.CoSCContractCodeOverage")]
    public class CoSCContractCodeOverage : ICoCollectable
    {
        public int BillingGLID { get; set; }
        public int BillingDeptID { get; set; }
        public string Description { get; set; } = string.Empty;
        public string BillingAcctNumber { get; set; } = string.Empty;
        public string BillingAcctName { get; set; } = string.Empty;
        public string BillingDeptNumber { get; set; } = string.Empty;
        public string BillingDeptName { get; set; } = string.Empty;
        public double Distribution { get; set; }
        private CoGLAcctProtection _objAcctProtection_BillingGLID;
        /// <summary>
        /// Created and loaded on the first read, then reused by this instance.
        /// </summary>
        public CoGLAcctProtection AcctProtection_BillingGLID
        {
            get
            {
                if (_objAcctProtection_BillingGLID == null)
                {
                    _objAcctProtection_BillingGLID = new CoGLAcctProtection();
                    _objAcctProtection_BillingGLID.Load("SCContractCodeOverages", "BillingGLID");
                }

                return _objAcctProtection_BillingGLID;
            }
        }

        public CoSCContractCodeOverage()
        {
        }
    }

    [ProgId("CoSCContractCodeOverages_NET.CoSCContractCodeOverages")]
    public class CoSCContractCodeOverages
    {
        private CoCollection<CoSCContractCodeOverage> _m_col;
        /// <summary>
        /// Created on first access, so Count, Add and the other members never meet a null
        /// collection.
        /// </summary>
        private CoCollection<CoSCContractCodeOverage> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCContractCodeOverage>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }
        public int Count
        {
            get { return _col.Count; }
        }
        /// <summary>
        /// The byte parameter limits the index that can be passed to 0 through 255.
        /// </summary>
        public CoSCContractCodeOverage Item(byte vIndex)
        {
            return _col[vIndex];
        }
        /// <summary>
        /// Returns the new count, which is the added line's 1-based position.
        /// </summary>
        public int Add(CoSCContractCodeOverage detail)
        {
            _col.Add(detail);
            return _col.Count;
        }
        public void Remove(byte vIndex)
        {
            _col.Remove(vIndex);
        }
        public void Clear()
        {
            _col.Clear();
        }
    }
}
