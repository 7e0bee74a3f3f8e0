namespace PellaLor.Common.Windows.TestCases
{
  /// <summary>
  /// A repair that a test case offers for what it found: its title and lines of description, and the link that
  /// runs it.
  /// </summary>
  public interface IUnitTestRepairDescription
  {
    /// <summary>
    /// Gets how serious the finding is.
    /// </summary>
    UnitTestResultEnum Result { get; }

    /// <summary>
    /// Gets the title of the finding.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets the lines that describe the finding.
    /// </summary>
    string[] Lines { get; }

    /// <summary>
    /// Gets the text of the link that runs the repair.
    /// </summary>
    string RepairLinkText { get; }

    /// <summary>
    /// Gets whether the repair needs the product's database.
    /// </summary>
    bool RequiresDatabase { get; }

    /// <summary>
    /// Gets whether the finding can be repaired.
    /// </summary>
    bool CanRepair { get; }

    /// <summary>
    /// Gets whether the last repair succeeded.
    /// </summary>
    bool RepairSuccessfull { get; }

    /// <summary>
    /// Runs the repair.
    /// </summary>
    void RunRepair();
  }
}
