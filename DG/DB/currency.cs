using System;
using System.Globalization;

namespace DG.DB {
    /// <summary>
    /// A money amount with four decimal places, like the SQL Server money type. Values are
    /// rounded half away from zero to four places when made.
    /// </summary>
    [Serializable]
    public struct currency : IComparable, IComparable<currency>, IEquatable<currency>, IFormattable {
        private readonly decimal _value;

        public currency(decimal value) {
            _value = Math.Round(value, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>Any number, or text holding one, as a currency; null or DBNull give 0.</summary>
        public static currency ConvertTo(object value) =>
            value == null || value is DBNull ? new currency(0m) : new currency(Convert.ToDecimal(value, CultureInfo.CurrentCulture));
        public static currency Add(currency a, currency b) => new currency(a._value + b._value);
        public static currency Subtract(currency a, currency b) => new currency(a._value - b._value);
        /// <summary>The amount with the given decimals and digit grouping, e.g. 1,234.50.</summary>
        public static string Format(currency value, int iDecimals) => value._value.ToString("N" + iDecimals, CultureInfo.CurrentCulture);

        // Arithmetic and comparisons run on double through the implicit conversions, and a result
        // stored back into a currency is rounded to four places again. Against a decimal (cur != 0m)
        // the comparison is exact.
        public static implicit operator currency(int value) => new currency(value);
        public static implicit operator currency(decimal value) => new currency(value);
        public static implicit operator currency(double value) => new currency((decimal)value);
        public static implicit operator double(currency value) => (double)value._value;
        public static explicit operator decimal(currency value) => value._value;
        public static bool operator ==(currency a, decimal b) => a._value == b;
        public static bool operator !=(currency a, decimal b) => a._value != b;

        public int CompareTo(currency other) => _value.CompareTo(other._value);
        public int CompareTo(object obj) => obj is currency c ? CompareTo(c) : _value.CompareTo(obj);
        public bool Equals(currency other) => _value == other._value;
        public override bool Equals(object obj) => obj is currency c && Equals(c);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString(CultureInfo.CurrentCulture);
        public string ToString(string format) => _value.ToString(format, CultureInfo.CurrentCulture);
        public string ToString(string format, IFormatProvider provider) => _value.ToString(format, provider);
    }
}
