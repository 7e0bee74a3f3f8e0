/*
 * Delegates through which unit tests report progress between step numbers and register repair
 * descriptions.
 */
namespace PellaLor.Common.Windows.TestCases
{
  public delegate void ReportProgressDelegate(UnitTestProgressTypeEnum type, string header, string message, int stepFrom, int stepTo);

  public delegate void AddRepairDescription(IUnitTestRepairDescription repairDescription);
}
