namespace PellaLor.Common.Windows.TestCases
{
  /// <summary>
  /// A test case of the diagnostics tools (the connectivity test, the system diagnostics): it runs its checks,
  /// reports its progress while it runs and hands on the repairs it can offer.
  /// </summary>
  public interface IUnitTest
  {
    /// <summary>
    /// Raised for each step of the test.
    /// </summary>
    event ReportProgressDelegate OnReportProgress;

    /// <summary>
    /// Raised for each repair that the test offers.
    /// </summary>
    event AddRepairDescription OnAddRepairDescription;

    /// <summary>
    /// Gets whether the test needs the product's database.
    /// </summary>
    bool RequiresDatabase { get; }

    /// <summary>
    /// Gets or sets whether the test is chosen to run when the tool starts.
    /// </summary>
    bool TestShouldRunByDefault { get; set; }

    /// <summary>
    /// Gets the name under which the tool lists the test.
    /// </summary>
    string TestDescription { get; }

    /// <summary>
    /// Runs the test.
    /// </summary>
    /// <returns>The outcome of its checks (flags).</returns>
    UnitTestResultEnum RunTest();
  }
}
