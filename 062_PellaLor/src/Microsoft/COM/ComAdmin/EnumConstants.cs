/*
 * Enumerations holding COM+ administration option values: authentication capabilities and level,
 * activation, application install and export options, and access-check level. All of them are
 * hidden from COM.
 */
using System.Runtime.InteropServices;

namespace Microsoft.COM.ComAdmin
{
    /// <summary>
    /// Each nonzero value is a distinct bit, so values can be OR-combined; for example, 0x20 | 0x2
    /// = 0x22 means static cloaking plus secure reference.
    /// </summary>
    [ComVisible(false)]
    public enum COMAdminAuthenticationCapabilitiesOptions
    {
       COMAdminAuthenticationCapabilitiesNone                  = 0,
       COMAdminAuthenticationCapabilitiesStaticCloaking        = 0x20,
       COMAdminAuthenticationCapabilitiesDynamicCloaking       = 0x40,
       COMAdminAuthenticationCapabilitiesSecureReference       = 0x2
    }

    [ComVisible(false)]
    public enum COMAdminAuthenticationLevelOptions
    {
      COMAdminAuthenticationDefault = 0,
      COMAdminAuthenticationNone = 1,
      COMAdminAuthenticationConnect = 2,
      COMAdminAuthenticationCall = 3,
      COMAdminAuthenticationPacket = 4,
      COMAdminAuthenticationIntegrity = 5,
      COMAdminAuthenticationPrivacy = 6
    }

    [ComVisible(false)]
    public enum COMAdminActivationOptions
    {
        COMAdminActivationInproc = 0,
        COMAdminActivationLocal = 1
    }

    [ComVisible(false)]
    public enum COMAdminApplicationInstallOptions
    {
        COMAdminInstallNoUsers = 0,
        COMAdminInstallUsers = 1,
        COMAdminInstallForceOverwriteOfFiles = 2
    }

    /// <summary>
    /// The nonzero values 1, 2 and 4 are distinct bits, so 1 | 4 = 5 requests exporting users and
    /// forcing overwrite together.
    /// </summary>
    [ComVisible(false)]
    public enum COMAdminApplicationExportOptions
    {
        COMAdminExportNoUsers = 0,
        COMAdminExportUsers = 1,
        COMAdminExportApplicationProxy = 2,
        COMAdminExportForceOverwriteOfFiles = 4
    }

    [ComVisible(false)]
    public enum COMAdminAccessChecksLevelOptions
    {
        COMAdminAccessChecksApplicationLevel = 0,
        COMAdminAccessChecksApplicationComponentLevel = 1
    }
        
}
