/*
 * Turns catalog strings, which hold metric numbers, into display text. It reads UnitsManager on
 * every call, so the output follows a change of units without anything being cached.
 */
using System.Globalization;
using UIOverhaul.Units;

namespace UIOverhaul.Products
{
    /// <summary>
    /// Formats catalog values in the current unit system: up to 2 decimals in metric, 1 in
    /// imperial. An empty or unreadable value gives the dash.
    /// </summary>
    public static class ProductFormat
    {
        private const string Dash = "—";
        private const float FeetPerMetre = 3.28084f;

        /// <summary>
        /// "12" gives 12; "1.5", an empty string, null or an out-of-range number give 0.
        /// </summary>
        public static int ParseIntOrZero(string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0;

        /// <summary>
        /// Invariant culture reads "1.5" the same on any machine; "1,5" fails, which gives the
        /// dash.
        /// </summary>
        internal static bool TryParseNumber(string value, out float n) =>
            float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out n);

        public static string OrDash(string value) => string.IsNullOrWhiteSpace(value) ? Dash : value;

        /// <summary>
        /// "2.5" shows as "2.5 m" in metric and as 2.5 × 3.28084 = 8.2021, i.e. "8.2 ft", in
        /// imperial.
        /// </summary>
        public static string LengthOrDash(string metres) =>
            TryParseNumber(metres, out float m) ? Length(m) + Unit : Dash;

        public static string AreaOrDash(string squareMetres)
        {
            if (!TryParseNumber(squareMetres, out float a)) return Dash;
            // Area scales by the square of the factor, about 10.764: "10" shows as "10 m²" or
            // "107.6 ft²".
            return Imperial ? Number(a * FeetPerMetre * FeetPerMetre) + " ft²" : Number(a) + " m²";
        }

        /// <summary>
        /// Both values must parse, or the result is the dash; the unit appears once at the end,
        /// e.g. "3" and "2" give "3 x 2 m".
        /// </summary>
        public static string DimensionsOrDash(string length, string width) =>
            TryParseNumber(length, out float l) && TryParseNumber(width, out float w)
                ? Length(l) + " x " + Length(w) + Unit
                : Dash;

        private static bool Imperial => UnitsManager.Instance.Current == UnitSystem.Imperial;

        private static string Unit => Imperial ? " ft" : " m";

        private static string Length(float metres) => Number(Imperial ? metres * FeetPerMetre : metres);

        /// <summary>
        /// Trailing zeros are dropped, so 2.0 gives "2" and 1.234 gives "1.23" in metric.
        /// </summary>
        private static string Number(float value) =>
            value.ToString(Imperial ? "0.#" : "0.##", CultureInfo.InvariantCulture);
    }
}
