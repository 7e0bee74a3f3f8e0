namespace PellaLor.Common.Resources
{
    /// <summary>
    /// Values start at 1, so a default or zero value matches no variant.
    /// </summary>
    public enum FontTypeEnum
    {
        Bold = 1,
        BoldItalic = 2,
        ExtraBold = 3,
        Italic = 4,
        Light = 5,
        LightItalic = 6,
        Regular = 7,
        ExtraBoldItalic = 8,
        SemiBold = 9,
        SemiBoldItalic = 10,
        /// <summary>No variant: what a font request that names none asks for.</summary>
        Unknown = 0
    }

    /// <summary>
    /// Web font file formats. Values start at 1, so zero matches none.
    /// </summary>
    public enum FontContentTypeEnum
    {
        Eot = 1,
        Woff2 = 2,
        Woff = 3,
        Ttf = 4,
        Svg = 5,
        /// <summary>The name the enterprise mail formatter gives the web open font format.</summary>
        WEBOFF_WOFF = Woff
    }
}
