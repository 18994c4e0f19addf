/*
 * Holds one activity code's labor account setup: the code's ID, text and description, plus three
 * account groups for labor, labor cost and labor cost applied. Each group has a GL ID with its
 * name and a department ID with its name. The class has no logic; every property reads or writes
 * its own field. Instances are kept in the CoCollection inside CoSCBillingAccountCodeLabors.
 */
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// The ProgId gives COM clients a fixed name to create this class by.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCBillingAccountCodeLabor_NET.CoSCBillingAccountCodeLabor")]
    public class CoSCBillingAccountCodeLabor : ICoCollectable
    {
        /// <summary>
        /// Integer IDs start at zero when unset, and no setter checks range, so zero or negative
        /// values pass through unchanged.
        /// </summary>
        int _lActivityCodeID;
        /// <summary>
        /// String fields start as empty rather than null, so a fresh object returns "" for every
        /// name; the setters still accept null.
        /// </summary>
        string _sActivityCode = string.Empty;
        string _sDescription = string.Empty;
        /// <summary>
        /// Nothing links an ID to its name, so callers must set both members of each pair to keep
        /// them consistent.
        /// </summary>
        int _lLaborGLID;
        string _sLaborName = string.Empty;
        int _lLaborDeptID;
        string _sLaborDeptName = string.Empty;
        int _lLaborCostGLID;
        string _sLaborCostName = string.Empty;
        int _lLaborCostDeptID;
        string _sLaborCostDeptName = string.Empty;
        int _lLaborCostAppliedGLID;
        string _sLaborCostAppliedName = string.Empty;
        int _lLaborCostAppliedDeptID;
        string _sLaborCostAppliedDeptName = string.Empty;

        public int ActivityCodeID
        {
            get { return _lActivityCodeID; }
            set { _lActivityCodeID = value; }
        }

        public string ActivityCode
        {
            get { return _sActivityCode; }
            set { _sActivityCode = value; }
        }

        public string Description
        {
            get { return _sDescription; }
            set { _sDescription = value; }
        }

        public int LaborGLID
        {
            get { return _lLaborGLID; }
            set { _lLaborGLID = value; }
        }

        public string LaborName
        {
            get { return _sLaborName; }
            set { _sLaborName = value; }
        }

        public int LaborDeptID
        {
            get { return _lLaborDeptID; }
            set { _lLaborDeptID = value; }
        }

        public string LaborDeptName
        {
            get { return _sLaborDeptName; }
            set { _sLaborDeptName = value; }
        }

        public int LaborCostGLID
        {
            get { return _lLaborCostGLID; }
            set { _lLaborCostGLID = value; }
        }

        public string LaborCostName
        {
            get { return _sLaborCostName; }
            set { _sLaborCostName = value; }
        }

        public int LaborCostDeptID
        {
            get { return _lLaborCostDeptID; }
            set { _lLaborCostDeptID = value; }
        }

        public string LaborCostDeptName
        {
            get { return _sLaborCostDeptName; }
            set { _sLaborCostDeptName = value; }
        }

        public int LaborCostAppliedGLID
        {
            get { return _lLaborCostAppliedGLID; }
            set { _lLaborCostAppliedGLID = value; }
        }

        public string LaborCostAppliedName
        {
            get { return _sLaborCostAppliedName; }
            set { _sLaborCostAppliedName = value; }
        }

        public int LaborCostAppliedDeptID
        {
            get { return _lLaborCostAppliedDeptID; }
            set { _lLaborCostAppliedDeptID = value; }
        }
        
        public string LaborCostAppliedDeptName
        {
            get { return _sLaborCostAppliedDeptName; }
            set { _sLaborCostAppliedDeptName = value; }
        }
    }
}
