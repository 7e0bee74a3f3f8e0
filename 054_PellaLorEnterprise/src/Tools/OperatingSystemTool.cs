using System;
using Microsoft.Win32;
using PellaLor.Enterprise.Diagnostics;
namespace PellaLor.Enterprise.Tools
{

    #region OperatingSystemVersionEnum
    /// <summary>
    /// No values are set, so the members count up from Unknown = 0; new versions must be added at
    /// the end to keep the stored values.
    /// </summary>
    public enum OperatingSystemVersionEnum : byte
    {
        Unknown,
        Windows95,
        Windows98,
        WindowsME,
        WindowsNT_Workstation,
        WindowsNT_Server,
        Windows2000_Workstation,
        Windows2000_Server,
        WindowsXP,
        Windows2003,
        WindowsVista,
        Windows2008,
        // the name the older administration site (AdminInterface) gives the first of the Vista generation
        WinVistaOrHigher = WindowsVista
    }
    #endregion

    #region REG_CHANGE_NOTIFY_FILTER
    /// <summary>
    /// These flags can be ORed together to watch several kinds of registry change at once.
    /// </summary>
    [Flags]
    public enum REG_CHANGE_NOTIFY_FILTER : ushort
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }
    #endregion
}

namespace PellaLor.Enterprise.MailServer
{
    #region ExchangeServerVersion

    /// <summary>
    /// Only Unknown has a value, -1; the rest follow on from 0, so Exchange_2000 is 0 and
    /// Exchange_2010 is 3.
    /// </summary>
    public enum ExchangeServerVersion
    { Unknown = -1, Exchange_2000, Exchange_2003, Exchange_2007 , Exchange_2010,
      // The name the Exchange server module gives an unknown version, which it detects.
      Auto_Detection = Unknown,
      // The names the Exchange environment and the Exchange connector give the versions (Exchange 12
      // and v8 are Exchange 2007).
      Exchange2000 = Exchange_2000, Exchange2003 = Exchange_2003, Exchange2007 = Exchange_2007, Exchange12 = Exchange_2007, EXV80 = Exchange_2007,
      // The name the post-installation program gives Exchange 2007.
      E2007 = Exchange_2007 }
    #endregion
}
