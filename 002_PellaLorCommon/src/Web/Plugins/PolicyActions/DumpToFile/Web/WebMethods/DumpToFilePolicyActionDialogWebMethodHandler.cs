using System;
using System.IO;

using PellaLor.Common.Net.Http;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins.PolicyActions.DumpToFile.Web.JSON;

namespace PellaLor.Common.Web.Plugins.PolicyActions.DumpToFile.Web.WebMethods
{
  #region class DumpToFilePolicyActionDialogWebMethodHandler

  /// <summary>
  /// Handles the web methods used by the configuration dialog of the dump to file policy action.
  /// </summary>
  public sealed class DumpToFilePolicyActionDialogWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>: PolicyActionWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
    where TREQUESTCONTEXT : RequestHandlerContext
    where TADMININTERACTION : IAdminInteraction
  {
    /// <summary>
    /// Web method name, matched against the request context name after its first 32 characters have
    /// been stripped.
    /// </summary>
    private const string METHOD_VALIDATE_DIRECTORYPATH = "validatedirectorypath";

    /// <summary>
    /// Ctor
    /// </summary>
    public DumpToFilePolicyActionDialogWebMethodHandler()
    {
    }

    /// <summary>
    /// Gets the names of the supported web methods.
    /// </summary>
    public override string[] SupportedWebMethodNames
    {
      get
      {
        return new string[] { METHOD_VALIDATE_DIRECTORYPATH };
      }
    }

    public override Guid[] ModuleGuids
    {
      // The handler is registered for these three module GUIDs; a request for any other module is
      // not routed here.
      get { return new Guid[] { new Guid("{61E45910-3BEA-42b4-B183-FBCE2F69B1BC}"), new Guid("{5A4AFE90-F0BF-4350-BBC3-D253698E4BFE}"), new Guid("{98833F1C-131C-448A-9EA8-9CC0AF7115C6}") }; }
    }

    protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
    {
      // The first 32 characters of the context name are skipped and the remainder selects the
      // method. A context name shorter than 32 characters throws ArgumentOutOfRangeException.
      switch (handlerContext.ContextName.Substring(32))
      {
        case METHOD_VALIDATE_DIRECTORYPATH:
          return ValidateDirectoryPath(handlerContext);

        default:
          // Unknown method names are answered with Not Found and do not throw.
          return HttpErrorCodeEnum.Not_Found;
      }
    }

    /// <summary>
    /// Checks whether the requested directory path is valid and exists.
    /// </summary>
    /// <param name="handlerContext">The request context.</param>
    /// <returns>Returns the result of writing the validation result.</returns>
    private static HttpErrorCodeEnum ValidateDirectoryPath(TREQUESTCONTEXT handlerContext)
    {
      // Only GET is served; any other verb falls through to the Method Not Allowed exception
      // below.
      if (handlerContext.HttpVerb == HttpVerbEnum.Get)
      {
        string entry = handlerContext.GetRequestValue("entry", String.Empty);

        // Short-circuit order matters: an empty entry or one with invalid path characters never
        // reaches Directory.Exists. Existence is checked against the server's file system under
        // the process identity, not the browser's machine.
        bool valid = !String.IsNullOrEmpty(entry)
                     && (entry.IndexOfAny(Path.GetInvalidPathChars()) == -1)
                     && Directory.Exists(entry);

        DumpToFileDirectoryPathValidationResultData result = new DumpToFileDirectoryPathValidationResultData(valid);

        return JSONHelper.OutputJSON<DumpToFileDirectoryPathValidationResultData>(handlerContext, result);
      }

      throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
    }
  }
  #endregion
}
