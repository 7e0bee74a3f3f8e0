namespace PellaLor.Common.Windows.TestCases
{
  /// <summary>
  /// The kind of a progress report of a test case: the test begins, reports a step (plain, passed, with a warning,
  /// failed) and ends (passed, with warnings, failed). The test cases and the tools that show their reports name
  /// the kinds in their own words; each name stands for the kind it is.
  /// </summary>
  public enum UnitTestProgressTypeEnum : byte
  {
    /// <summary>The test begins (the header is its title).</summary>
    StartInfo = 0,
    /// <summary>The test begins.</summary>
    SubTestBegin = StartInfo,
    /// <summary>The test begins.</summary>
    Important = StartInfo,
    /// <summary>The test begins.</summary>
    Header = StartInfo,
    /// <summary>The test begins.</summary>
    HeaderOperation = StartInfo,
    /// <summary>The test begins.</summary>
    CurrentStep = StartInfo,

    /// <summary>A step of the test.</summary>
    ProgressInfo = 1,
    /// <summary>A step of the test.</summary>
    Progress = ProgressInfo,
    /// <summary>A step of the test.</summary>
    Normal = ProgressInfo,
    /// <summary>A step of the test.</summary>
    Result = ProgressInfo,
    /// <summary>A step of the test.</summary>
    Running = ProgressInfo,
    /// <summary>A step of the test.</summary>
    CurrentAction = ProgressInfo,
    /// <summary>A step of the test.</summary>
    Information = ProgressInfo,
    /// <summary>A step of the test.</summary>
    Message = ProgressInfo,
    /// <summary>A step of the test.</summary>
    Operation = ProgressInfo,

    /// <summary>A step passed.</summary>
    ProgressSuccess = 2,
    /// <summary>A step passed.</summary>
    Results = ProgressSuccess,
    /// <summary>A step passed.</summary>
    Succeeded = ProgressSuccess,
    /// <summary>A step passed.</summary>
    SubResult = ProgressSuccess,
    /// <summary>A step passed.</summary>
    Success = ProgressSuccess,

    /// <summary>A step gave a warning.</summary>
    ProgressWarning = 3,
    /// <summary>A step gave a warning.</summary>
    Warning = ProgressWarning,

    /// <summary>A step failed.</summary>
    ProgressError = 4,
    /// <summary>A step failed.</summary>
    Error = ProgressError,
    /// <summary>A step failed.</summary>
    Failed = ProgressError,
    /// <summary>A step failed.</summary>
    Failure = ProgressError,

    /// <summary>The test ended and passed.</summary>
    EndSuccess = 5,
    /// <summary>The test ended and passed.</summary>
    SubTestEnd = EndSuccess,
    /// <summary>The test ended and passed.</summary>
    NoRepairRequired = EndSuccess,
    /// <summary>The test ended and passed.</summary>
    FooterSuccess = EndSuccess,
    /// <summary>The test ended and passed.</summary>
    SuccessHeader = EndSuccess,
    /// <summary>The test ended and passed.</summary>
    TestFinishedSuccessfully = EndSuccess,
    /// <summary>The test ended and passed.</summary>
    Finished = EndSuccess,
    /// <summary>The test ended and passed.</summary>
    Finished_Succeeded = EndSuccess,

    /// <summary>The test ended with warnings.</summary>
    EndWarning = 6,
    /// <summary>The test ended with warnings.</summary>
    SubTestEndError = EndWarning,
    /// <summary>The test ended with warnings.</summary>
    RepairFailed = EndWarning,
    /// <summary>The test ended with warnings.</summary>
    FooterWarning = EndWarning,
    /// <summary>The test ended with warnings.</summary>
    WarningHeader = EndWarning,
    /// <summary>The test ended with warnings.</summary>
    TestWarning = EndWarning,
    /// <summary>The test ended with warnings.</summary>
    Warned = EndWarning,
    /// <summary>The test ended with warnings.</summary>
    Finished_Warning = EndWarning,

    /// <summary>The test ended and failed.</summary>
    EndError = 7,
    /// <summary>The test ended and failed.</summary>
    SubTestEndFatal = EndError,
    /// <summary>The test ended and failed.</summary>
    FatalError = EndError,
    /// <summary>The test ended and failed.</summary>
    Footer = EndError,
    /// <summary>The test ended and failed.</summary>
    FailureHeader = EndError,
    /// <summary>The test ended and failed.</summary>
    TestFailed = EndError,
    /// <summary>The test ended and failed.</summary>
    Finished_Failed = EndError
  }
}
