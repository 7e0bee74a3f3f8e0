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
    }
}
