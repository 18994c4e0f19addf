/*
 * Pairs one combined labor line with the source lines merged into it, and spreads any hours the
 * combined totals gained back over those sources. The caller sets AggregatedLaborHours and
 * AggregatedOvertimeHours. The Additional properties compare these with Labor, and
 * DistributeAdditionalMinutes adjusts each source.
 */
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCQReportAggregatedLabor : ICoCollectable
    {
        public double AggregatedLaborHours;
        public double AggregatedOvertimeHours;

        public CoSCQReportAggregatedLabor(CoSCQReportLabor oLabor, CoSCQReportLabor oSourceLabor)
        {
            Labor = oLabor;
            SourceLabors = new CoSCQReportLabors();
            SourceLabors.Add(oSourceLabor);
        }

        public CoSCQReportLabor Labor { get; set; }
        public CoSCQReportLabors SourceLabors { get; set; }

        /// <summary>
        /// Truncated to whole minutes: an aggregate of 2.5 hours against 2.0 in Labor gives 30.
        /// </summary>
        public int AdditionalLaborMinutes
        {
            get { return (int) ((AggregatedLaborHours - Labor.LaborHours)*60); }
        }

        public int AdditionalOvertimeMinutes
        {
            get { return (int) ((AggregatedOvertimeHours - Labor.OvertimeHours)*60); }
        }

        /// <summary>
        /// Adds an equal share to each source, then gives the last source the gap between the
        /// aggregate and the new sum, so the source hours total exactly the aggregate. It needs at
        /// least one source, which the constructor supplies.
        /// </summary>
        public void DistributeAdditionalMinutes()
        {
            double additionalLaborMinutesPerLabor = AdditionalLaborMinutes/SourceLabors.Count;
            double additionalOvertimeMinutesPerLabor = AdditionalOvertimeMinutes/SourceLabors.Count;

            double distributedAdditionalLaborHours = 0;
            double distributedAdditionalOvertimeHours = 0;
            for(int laborIndex = 0; laborIndex < SourceLabors.Count; laborIndex++)
            {
                SourceLabors[laborIndex].LaborHours += additionalLaborMinutesPerLabor/60;
                SourceLabors[laborIndex].OvertimeHours += additionalOvertimeMinutesPerLabor/60;

                distributedAdditionalLaborHours += SourceLabors[laborIndex].LaborHours;
                distributedAdditionalOvertimeHours += SourceLabors[laborIndex].OvertimeHours;
            }

            SourceLabors[SourceLabors.Count - 1].LaborHours += AggregatedLaborHours - distributedAdditionalLaborHours;
            SourceLabors[SourceLabors.Count - 1].OvertimeHours += AggregatedOvertimeHours - distributedAdditionalOvertimeHours;
        }
    }
}
