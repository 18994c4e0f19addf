/*
 * Holds one cost code assignment for an agent as plain fields: the link row key, the cost code
 * with its description, rate and group, and a start and end date. CoSHAgentOutCostCodes fills
 * these from the database and reads IsDirty and Deleted to decide whether Save inserts, updates or
 * deletes the row.
 */
using System;
using System.Runtime.InteropServices;

using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSHAgentOutCostCode_NET.CoSHAgentOutCostCode")]
    public class CoSHAgentOutCostCode : ICoCollectable
    {
        private const string ME_NAME = "CoSHAgentOutCostCode";

        /// <summary>
        /// ID is the assignment row's own key. Zero marks an entry that is not yet stored; Save
        /// inserts it and writes the new key back here.
        /// </summary>
        public int ID { get => _lID; set { _lID = value; } }
        public int OutCostCodeID { get => _lOutCostCodeID; set { _lOutCostCodeID = value; } }
        public string OutCostCode { get => _sOutCostCode; set { _sOutCostCode = value; } }
        public string Description { get => _sDescription; set { _sDescription = value; } }
        public float Rate { get => _nRate; set { _nRate = value; } }
        public string Group { get => _sGroup; set { _sGroup = value; } }
        public int GroupID { get => _lGroupID; set { _lGroupID = value; } }
        public DateTime StartDate { get => _dStartDate; set { _dStartDate = value; } }
        public DateTime EndDate { get => _dEndDate; set { _dEndDate = value; } }
        public bool IsDirty { get => _bIsDirty; set { _bIsDirty = value; } }
        public bool Deleted { get => _bDeleted; set { _bDeleted = value; } }

        private int _lID = 0;
        private int _lOutCostCodeID = 0;
        private string _sOutCostCode = string.Empty;
        private string _sDescription = string.Empty;
        private float _nRate = 0;
        private string _sGroup = string.Empty;
        private int _lGroupID = 0;
        private DateTime _dStartDate = DG.DB.Utils.Basic.DateNull;
        private DateTime _dEndDate = DG.DB.Utils.Basic.DateNull;
        private bool _bIsDirty = false;
        private bool _bDeleted = false;

    }

}
