using System;
using System.Text.RegularExpressions;

internal static class FormatForSageLevel3 {//these regex tests are for visa and mc level3
    private const string REGEX_1 = @"[^\w'\-\s\.,#\/]";//allowed chars  a-z A-Z 0-9 ' - "space" . , #  /
    private const string REGEX_PRODUCT_CODE = @"[^\w'\-\s\.,]";//allowed chars  a-z A-Z 0-9 ' - "space" . ,
    /// <summary>
    /// Characters outside this class are removed, so the result can be shorter than the input and
    /// can be empty; an input made only of rejected characters returns "".
    /// </summary>
    private const string REGEX_ORDER_NUMBER = @"([^\.\,\:\;\|\=\+\^\-\'\$\w\s\#\!\$\?\%\&\/\\])";
    private const string REGEX_ITEM_DESCRIPTION = @"([^\.\,\:\;\|\=\^\-\'\$\w\s\#\!\$\?\%\&\/\\])";
    public static string RemoveInvalid_Null(string s) {
        if (s != null)
            return Regex.Replace(s, REGEX_1, "");
        return null;
    }
    public static string RemoveInvalid_OrderNumber(string s) {//used for Order Number and Invoice number fields 
        if (s != null)
            return Regex.Replace(s, REGEX_ORDER_NUMBER, "");
        return null;
    }
    /// <summary>
    /// Email text is passed through unchanged; only null, empty or whitespace input becomes null.
    /// </summary>
    public static string RemoveInvalid_Email(string s) {
        if (!string.IsNullOrWhiteSpace(s)) {
            return s;
        }
        return null;
    }
    /// <summary>
    /// Blank input gives the literal "Not Provided" instead of null or empty, so the field is never
    /// sent empty.
    /// </summary>
    public static string RemoveInvalid1_NotProvided(string s) {
        if (!string.IsNullOrWhiteSpace(s))
            return Regex.Replace(s, REGEX_1, "");
        return "Not Provided";
    }
    /// <summary>
    /// Same as REGEX_1 but '#' and '/' are also removed.
    /// </summary>
    public static string RemoveInvalid_ProductCode_NotProvided(string s) {//Sage product code field
        if (!string.IsNullOrWhiteSpace(s))
            return Regex.Replace(s, REGEX_PRODUCT_CODE, "");
        return "Not Provided";
    }
    public static string RemoveInvalid_ItemDescription_NotProvided(string s) {//Sage item desc field
        if (!string.IsNullOrWhiteSpace(s))
            return Regex.Replace(s, REGEX_ITEM_DESCRIPTION, "");
        return "Not Provided";
    }
}//end FormatForSageLevel3 class
