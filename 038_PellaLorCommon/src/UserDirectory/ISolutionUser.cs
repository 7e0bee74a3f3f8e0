using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// The user of a directory with more specific informatiom
  /// </summary>
  public interface ISolutionUser : IUser
  {

    /// <summary>
    /// The UpdateType is used by the MailService
    /// to determine if the user has been updated,
    /// added or removed
    /// </summary>
    SolutionUserUpdateTypeEnum UpdateType { get; }

    /// <summary>
    /// Marks the user as updated by setting the
    /// appropriate flag to UpdateType. Normally
    /// called by IUserManager.
    /// </summary>
    void SetUpdateFlag();

    /// <summary>
    /// Marks the user as deleted by setting the
    /// appropriate flag to UpdateType. Normally
    /// called by IUserManager.
    /// </summary>
    void SetDeleteFlag();
  }
}
