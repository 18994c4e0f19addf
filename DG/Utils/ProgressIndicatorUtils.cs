namespace DG.Utils {
    /// <summary>Reports the progress of a long job to whoever started it (the host's progress bar).</summary>
    public interface IProgressIndicator {
        /// <summary>Shows the message and moves the bar to step iStep (1-based); -1 moves it one step on.</summary>
        void AdvanceStep(string sMessage, int iStep = -1);
    }

    /// <summary>The pieces that a long job is cut into, so that its progress can be shown step by step.</summary>
    public static class ProgressIndicatorUtils {
        /// <summary>One record of a job: its ID, the step it belongs to, and the record count shown when that step starts.</summary>
        public struct StepRecord {
            public int ID;
            public int StepValue;
            public int StepStartDisplayValue;
        }

        /// <summary>One step that covers a range of record IDs.</summary>
        public class StepBatch {
            public int StepStartRecordID { get; set; }
            public int StepEndRecordID { get; set; }
            public int StepStartDisplayValue { get; set; }
            public int RecordCountInAllSteps { get; set; }
        }
    }
}
