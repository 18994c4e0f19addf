namespace DG.EA.BL
{
    /// <summary>
    /// How serious a validation message is: a warning stops the entry, a warning-continue lets the
    /// user go on after seeing it.
    /// </summary>
    public static class CoConstErrors
    {
        public const int ERRORSEVERITY_WARNING = 1;
        public const int ERRORSEVERITY_WARNINGCONTINUE = 2;
    }
}
