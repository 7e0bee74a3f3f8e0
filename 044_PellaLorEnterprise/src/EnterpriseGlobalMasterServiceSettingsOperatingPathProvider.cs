/*
 * Maps the operating system type reported by OSInfoEx to a slash-separated path under
 * GlobalMasterServiceSettings/Enterprise, with one segment for each recognised Windows release.
 */
namespace PellaLor.Enterprise
{
    using PellaLor.Common;
    using PellaLor.Common.Platform;

    public static class EnterpriseGlobalMasterServiceSettingsOperatingPathProvider
    {
        /// <summary>
        /// Each recognised enum value returns its own segment, and every path ends with a slash, so
        /// a caller can append further segments directly.
        /// </summary>
        public static string GetOperatingSystemXmlPath()
        {
            // The switch is evaluated once per call, so the operating system is queried each time
            // the method is called.
            switch (OSInfoEx.GetOperatingSystemType())
            {
                case OperatingSystemVersionEnum.WindowsXP:
                    return @"/GlobalMasterServiceSettings/Enterprise/WindowsXP/";

                case OperatingSystemVersionEnum.Windows2000:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2000/";

                case OperatingSystemVersionEnum.WindowsVista:
                    return @"/GlobalMasterServiceSettings/Enterprise/WindowsVista/";

                case OperatingSystemVersionEnum.Windows2003:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2003/";

                case OperatingSystemVersionEnum.Windows7:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows7/";

                case OperatingSystemVersionEnum.Windows8:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows8/";

                case OperatingSystemVersionEnum.Windows8_1:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows8_1/";

                case OperatingSystemVersionEnum.Windows2012R2:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2012R2/";

                case OperatingSystemVersionEnum.Windows10:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows10/";

                case OperatingSystemVersionEnum.Windows2008:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2008/";

                case OperatingSystemVersionEnum.Windows2008R2:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2008R2/";

                case OperatingSystemVersionEnum.Windows2012:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2012/";

                case OperatingSystemVersionEnum.Windows2016:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2016/";

                case OperatingSystemVersionEnum.Windows2019:
                    return @"/GlobalMasterServiceSettings/Enterprise/Windows2019/";

                // Any type not listed here, including newer releases, falls back to the
                // WindowsUnknown segment instead of failing.
                default:
                    return @"/GlobalMasterServiceSettings/Enterprise/WindowsUnknown/";
            }
        }
    }
}
