/*
 * Holds one interrupt's description, code ID, code text and hours, and tracks edits against a
 * snapshot. CreateClone stores a copy in _oClone, and IsDirty compares the current values with
 * that copy, so call CreateClone after loading or saving to set the baseline.
 */
using DG.DB;
using DG.Utils.Obsolete.Conversion;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReportInterrupt_NET.CoSCReportInterrupt")]
    public class CoSCReportInterrupt : ICoCollectable
    {
        private const string ME_NAME = "CoSCReportInterrupt";

        public string Description { get; set; } = string.Empty;

        public int InterruptCodeID { get; set; } = 0;

        public string IntCode { get; set; } = string.Empty;

        public string IntCodeDesc { get; set; } = string.Empty;

        public double Hours { get; set; } = 0.0;

        /// <summary>
        /// CreateClone returns this same object, so a caller that edits the returned clone also
        /// moves the baseline IsDirty compares against.
        /// </summary>
        private CoSCReportInterrupt _oClone = null;

        internal void CloneOf(CoSCReportInterrupt oInterrupt)
        {
            this.Description = oInterrupt.Description;
            this.InterruptCodeID = oInterrupt.InterruptCodeID;
            this.IntCode = oInterrupt.IntCode;
            this.IntCodeDesc = oInterrupt.IntCodeDesc;
            this.Hours = oInterrupt.Hours;
        }

        public CoSCReportInterrupt CreateClone()
        {
            _oClone = new CoSCReportInterrupt();
            _oClone.CloneOf(this);
            return _oClone;
        }

        /// <summary>
        /// Returns true until CreateClone has run at least once.
        /// </summary>
        public bool IsDirty()
        {
            if ((_oClone == null)) { return true; }
            // Only Description, InterruptCodeID and Hours are compared, so changing only IntCode
            // or IntCodeDesc leaves the result false.
            if ((_oClone.Description != this.Description)) { return true; }
            if ((_oClone.InterruptCodeID != this.InterruptCodeID)) { return true; }
            if ((_oClone.Hours != this.Hours)) { return true; }

            return false;
        }
    }
}
