/*
 * Names the two embedded XML resources that describe the SQLite database structure and data, and
 * exposes the assembly that carries them.
 */
using System.Reflection;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data
{
  /// <summary>
  /// 
  /// </summary>
  static class ResourcePathDefinitions
  {
    /// <summary>
    /// 
    /// </summary>
    internal const string EXTENDEDSMTPFILTERINGSERVICE_DATA_SQLITE_DB_STRUCTURE = @"PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data.SQLite.Resources.DBStructure.xml";
    /// <summary>
    /// 
    /// </summary>
    internal const string EXTENDEDSMTPFILTERINGSERVICE_DATA_SQLITE_DB_DATA = @"PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data.SQLite.Resources.DBData.xml";

    /// <summary>
    /// 
    /// </summary>
    internal static Assembly ResourceAssembly
    {
      // GetExecutingAssembly returns the assembly containing this class, so both resources must be
      // embedded in it.
      get { return (Assembly.GetExecutingAssembly()); }
    }
  }
}
