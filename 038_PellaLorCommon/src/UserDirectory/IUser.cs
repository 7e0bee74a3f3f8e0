using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// A user of a directory, as the solution sees it: the plug-in view of the user (unique ID,
  /// names, addresses, state, policies, language and usergroup).
  /// </summary>
  public interface IUser : IPluginUser
  {
  }
}
