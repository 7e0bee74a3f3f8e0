using PellaLor.Common;
using PellaLor.Common.IO;
using System.IO;

namespace PellaLor.Enterprise.Resources
{
  /// <summary>
  /// Provides information and operations on the resources located in this assembly
  /// </summary>
  public static class ResourceInfo
  {
    #region Methods
    
    /// <summary>
    /// Extracts the OutOfProcessEngine executable into the specified path. The name of the file is obfuscated
    /// using the product type guid of the current white label configuration
    /// </summary>
    /// <param name="path">The path to extract to.</param>
    /// <param name="pathEXE">The EXE location.</param>
    /// <returns>True if extracted OK</returns>
    public static bool Extract_OutOfProcessEngine(string path, out string pathEXE)
    {
      // filenames obfuscated with the whitelabel guid

      pathEXE = Path.Combine(path,
                             "SFOOPE" + WhitelabelConfiguration.ProductTypeGuid + ".exe");
      // The config file is named after the executable plus .config, which is the name .NET loads
      // next to an executable.
      string pathConfig = Path.Combine(path,
                                       "SFOOPE" + WhitelabelConfiguration.ProductTypeGuid + ".exe.config");

      string internalEXEName =
        Path.Combine(Configuration.AssemblyPath, "PellaLor.Enterprise.Resources.OutOfProcessEngine.exe");
      string internalConfigName =
        Path.Combine(Configuration.AssemblyPath, "PellaLor.Enterprise.Resources.OutOfProcessEngine.exe.config");


      // Both files are overwritten. If the executable copy fails, the config copy is not attempted
      // and false is returned.
      return FileHelper.FileCopy(internalEXEName, pathEXE, true) &&
        FileHelper.FileCopy(internalConfigName, pathConfig, true);
    }
    #endregion
  }
}
