using System.Linq;

namespace DG.Utils {
    /// <summary>The rule for a strong password.</summary>
    public static class PasswordUtils {
        public const string PASSREQ = "A strong password has at least 8 characters and holds an upper-case letter, a lower-case letter, a digit and a symbol.";

        /// <summary>True when sPassword keeps the strong-password rule (PASSREQ).</summary>
        public static bool ValidatePwd(string sPassword) =>
            sPassword != null && sPassword.Length >= 8
            && sPassword.Any(char.IsUpper) && sPassword.Any(char.IsLower) && sPassword.Any(char.IsDigit)
            && sPassword.Any(c => !char.IsLetterOrDigit(c));
    }
}
