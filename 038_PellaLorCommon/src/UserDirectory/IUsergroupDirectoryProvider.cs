using PellaLor.Common.Datatypes;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// The singleton that holds the usergroup directory in force; callers resolve it through the
  /// ObjectContainer and reach the directory through Current.
  /// </summary>
  public interface IUsergroupDirectoryProvider : IObjectProvider<IUsergroupDirectory>, ISingleton
  {
  }
}
