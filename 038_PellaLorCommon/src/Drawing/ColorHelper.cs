using System.Drawing;
using System.Globalization;

namespace PellaLor.Common.Drawing
{
    /// <summary>
    /// Writes colours the way HTML and CSS take them.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Gets the colour as six hexadecimal digits RRGGBB (without '#'); the alpha channel is
        /// left out.
        /// </summary>
        public static string ToHex(Color color)
        {
            return color.R.ToString("X2", CultureInfo.InvariantCulture)
                + color.G.ToString("X2", CultureInfo.InvariantCulture)
                + color.B.ToString("X2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a colour written as six hexadecimal digits RRGGBB, with or without a leading '#'
        /// (the form of <see cref="ToHex"/> and of the whitelabel colour settings).
        /// </summary>
        public static Color FromHex(string hex)
        {
            if (hex == null)
                throw new System.ArgumentNullException("hex");
            string digits = hex.StartsWith("#") ? hex.Substring(1) : hex;
            if (digits.Length != 6)
                throw new System.FormatException("The colour '" + hex + "' is not of six hexadecimal digits.");
            int rgb = int.Parse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            return Color.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }
    }
}
