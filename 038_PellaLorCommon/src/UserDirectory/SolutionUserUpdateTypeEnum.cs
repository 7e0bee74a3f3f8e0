using System;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// The pending changes of a user, as single bit values that are combined with | and tested
  /// with &amp;. A solution adds its own values (from 8 up) in a derived class, which hides
  /// ResolveType to know them.
  /// </summary>
  public class SolutionUserUpdateTypeEnum : IntEnum
  {
    #region Constructors

    protected SolutionUserUpdateTypeEnum(Int32 value, String description)
      : base(value, description)
    {
    }

    #endregion

    #region Public Data

    public static readonly SolutionUserUpdateTypeEnum None = new SolutionUserUpdateTypeEnum(0, "None");

    public static readonly SolutionUserUpdateTypeEnum Updated = new SolutionUserUpdateTypeEnum(1, "Updated");

    public static readonly SolutionUserUpdateTypeEnum Deleted = new SolutionUserUpdateTypeEnum(2, "Deleted");

    #endregion

    #region Methods

    /// <summary>
    /// Gives the named value of a code, or a value of its own for a combination of flags.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <returns>The value.</returns>
    protected static SolutionUserUpdateTypeEnum ResolveType(Int32 code)
    {
      switch (code)
      {
        case 0:
          return None;
        case 1:
          return Updated;
        case 2:
          return Deleted;
        default:
          return new SolutionUserUpdateTypeEnum(code, code.ToString());
      }
    }

    #endregion

    #region Operators

    public static explicit operator Int32(SolutionUserUpdateTypeEnum value)
    {
      return value.Value;
    }

    public static explicit operator SolutionUserUpdateTypeEnum(Int32 code)
    {
      return ResolveType(code);
    }

    public static SolutionUserUpdateTypeEnum operator |(SolutionUserUpdateTypeEnum a, SolutionUserUpdateTypeEnum b)
    {
      return ResolveType(a.Value | b.Value);
    }

    public static SolutionUserUpdateTypeEnum operator &(SolutionUserUpdateTypeEnum a, SolutionUserUpdateTypeEnum b)
    {
      return ResolveType(a.Value & b.Value);
    }

    #endregion
  }
}
