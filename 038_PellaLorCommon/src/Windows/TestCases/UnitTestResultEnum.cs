using System;

namespace PellaLor.Common.Windows.TestCases
{
  /// <summary>
  /// The outcome of a test case (flags: a test ORs the outcome of each check into its result). The test cases
  /// name the three outcomes in their own words; each name stands for the outcome it is.
  /// </summary>
  [Flags]
  public enum UnitTestResultEnum : byte
  {
    /// <summary>Nothing checked yet.</summary>
    None = 0,
    /// <summary>Nothing checked yet.</summary>
    Unaffected = None,

    /// <summary>A check passed.</summary>
    Success = 1 << 0,
    /// <summary>A check passed (a connection was made).</summary>
    ThingsFixed = Success,

    /// <summary>A check found something to look at.</summary>
    Warning = 1 << 1,
    /// <summary>A check found something to look at.</summary>
    CouldNotFixAll = Warning,
    /// <summary>A check found something to look at.</summary>
    FailWarning = Warning,
    /// <summary>A check found something to look at.</summary>
    WarningSet = Warning,

    /// <summary>A check failed.</summary>
    Failure = 1 << 2,
    /// <summary>A check failed.</summary>
    Failed = Failure,
    /// <summary>A check failed.</summary>
    Error = Failure,
    /// <summary>A check failed.</summary>
    FatalError = Failure,
    /// <summary>A check failed.</summary>
    Suspicious = Failure,
    /// <summary>A check failed.</summary>
    Critical = Failure,
    /// <summary>A check failed.</summary>
    CriticalSet = Failure
  }
}
