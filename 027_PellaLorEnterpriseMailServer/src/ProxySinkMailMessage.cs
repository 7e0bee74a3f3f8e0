/*
 * Post-processes the string array returned by the proxy's sink processing before the results go
 * back to the caller.
 */
using System.Runtime.CompilerServices;
using PellaLor.Enterprise;
using PellaLor.Enterprise.UserDirectory;
using System.Runtime.Remoting.Messaging;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.MailServer
{
	public class ProxySinkMailMessage
	{
    #region Constructor

    private ProxySinkMailMessage()
    {
    }

    #endregion //Constructor

    #region Statics

    /// <summary>
    /// Finds the first "move" entry that has a following element. If that element is a path, it is
    /// split, and CreateSPAMfolder runs on the parent of the split's parent part. A null path, a
    /// trailing "move" or no "move" at all creates nothing. The array itself is always returned
    /// unchanged.
    /// </summary>
    public static string[] ConvertProcessResults(string[] processResults)
    {
      for(int argCount = 0, totalArgCount = processResults.Length; argCount != totalArgCount; argCount++)
      {
        if (processResults[argCount] == "move" && argCount + 1 != totalArgCount)
        {
          if (processResults[argCount + 1] == null)
          {
            break;
          }

          string parentFolderPath;
          string rootFolderPath;

          ExchangePathHelper.SplitPath(processResults[argCount + 1],out parentFolderPath,out rootFolderPath);
          ExchangePathHelper.CreateSPAMfolder(ExchangePathHelper.GetParentFolderPath(parentFolderPath));
          break;
        }
      }

      return processResults;
    }

    #endregion //Statics
  }

}
