namespace DG.EA.BL {
    /// <summary>The severity that a check reports with its message (1 is an error that stops).</summary>
    public static class CoConstErrors {
        public const int ERRORSEVERITY_ERROR = 1;
        public const int ERRORSEVERITY_WARNING = 2;
        /// <summary>A warning after which the action goes on.</summary>
        public const int ERRORSEVERITY_WARNINGCONTINUE = 3;
    }
}
