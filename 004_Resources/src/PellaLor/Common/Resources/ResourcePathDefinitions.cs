/*
 * Holds manifest resource names for embedded files and builds the file names of flag images and
 * web fonts from locale identifiers and font enums. The constants and the name builders stand
 * alone: GetFontPath calls GetFontFileExtension for its suffix, and the ResourceAssembly property
 * forwards to ResourceInfo. The builders return bare file names with no folder or namespace
 * prefix.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace PellaLor.Common.Resources
{
    public static class ResourcePathDefinitions
    {
        #region Net.Http

        /// <summary>
        /// GetManifestResourceStream matches manifest names case-sensitively, so each constant must
        /// match the embedded name exactly, dots and extension included.
        /// </summary>
        public const string Net_Http_WebServerErrorPage = "PellaLor.Common.Resources.Net.Http.WebServerErrorPage.htm";

        #endregion // Net.Http

        #region Platform.Webserver

        #region Platform.Webserver.Apache

        #endregion // Platform.Webserver.Apache

        #region Platform.Webserver.IIS

        public const string Platform_IIS_IISWeb2k = "PellaLor.Common.Resources.Platform.Webserver.IIS.iisweb2k.vbs";
        public const string Platform_IIS_IISWeb2k3 = "PellaLor.Common.Resources.Platform.Webserver.IIS.iisweb2k3.vbs";

        #endregion // Platform.Webserver.IIS

        #endregion // Platform.Webserver

        /// <summary>
        /// The assembly that holds these resources (<see cref="ResourceInfo.ResourceAssembly"/>).
        /// </summary>
        public static System.Reflection.Assembly ResourceAssembly
        {
            get { return ResourceInfo.ResourceAssembly; }
        }

        #region Methods

        /// <summary>
        /// Returns the lower-case two-letter region code plus ".gif", or null when no region can be
        /// derived; for example, 1033 gives RegionInfo "US" and so "us.gif".
        /// </summary>
        public static string GetFlagResource(int lcid)
        {
            // Special cases to handle.
            string language = null;
            switch (lcid)
            {
                case 2129: // Bhutan
                    language = "bt";
                    break;
                case 2128: // Mongolia
                    language = "mn";
                    break;
                default:
                    try
                    {
                        // RegionInfo throws for neutral cultures and unknown identifiers; the
                        // catch leaves language null, so the method returns null instead of
                        // throwing.
                        RegionInfo region = new RegionInfo(lcid);
                        // ToLowerInvariant gives the same result whatever the current culture is.
                        language = region.TwoLetterISORegionName.ToLowerInvariant();
                    }
                    catch (Exception exc)
                    {
                        // just hide it
                    }
                    break;
            }

            if (language == null)
            {
                return null;
            }

            return language + ".gif";
        }


        /// <summary>
        /// Values outside the five listed members throw InvalidEnumArgumentException instead of
        /// returning an empty extension.
        /// </summary>
        public static string GetFontFileExtension(FontContentTypeEnum fontContentType)
        {
            switch (fontContentType)
            {
                case FontContentTypeEnum.Eot:
                    return ".eot";
                case FontContentTypeEnum.Woff2:
                    return ".woff2";
                case FontContentTypeEnum.Woff:
                    return ".woff";
                case FontContentTypeEnum.Ttf:
                    return ".ttf";
                case FontContentTypeEnum.Svg:
                    return ".svg";
                default:
                    throw new InvalidEnumArgumentException("fontContentType", (int)fontContentType, typeof(FontContentTypeEnum));
            }
        }


        /// <summary>
        /// Returns only a file name; for example, Bold with Woff2 gives
        /// "opensans-bold-webfont.woff2". An unknown fontType throws before the content type is
        /// checked, and an unknown content type then throws from GetFontFileExtension.
        /// </summary>
        public static string GetFontPath(FontTypeEnum fontType, FontContentTypeEnum fontContentType)
        {
            string fontFileName;

            switch (fontType)
            {
                case FontTypeEnum.Bold:
                    fontFileName = "opensans-bold-webfont";
                    break;
                case FontTypeEnum.BoldItalic:
                    fontFileName = "opensans-bolditalic-webfont";
                    break;
                case FontTypeEnum.ExtraBold:
                    fontFileName = "opensans-extrabold-webfont";
                    break;
                case FontTypeEnum.Italic:
                    fontFileName = "opensans-italic-webfont";
                    break;
                case FontTypeEnum.Light:
                    fontFileName = "opensans-light-webfont";
                    break;
                case FontTypeEnum.LightItalic:
                    fontFileName = "opensans-lightitalic-webfont";
                    break;
                case FontTypeEnum.Regular:
                    fontFileName = "opensans-regular-webfont";
                    break;
                case FontTypeEnum.ExtraBoldItalic:
                    fontFileName = "opensans-extrabolditalic-webfont";
                    break;
                case FontTypeEnum.SemiBold:
                    fontFileName = "opensans-semibold-webfont";
                    break;
                case FontTypeEnum.SemiBoldItalic:
                    fontFileName = "opensans-semibolditalic-webfont";
                    break;
                default:
                    throw new InvalidEnumArgumentException("fontType", (int)fontType, typeof(FontTypeEnum));
            }

            return fontFileName + GetFontFileExtension(fontContentType);
        }

        #endregion // Methods
    }
}
