using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Resources.Text
{
  /// <summary>
  /// Marks a text section of the Enterprise product line.
  /// </summary>
  public interface IEnterpriseTextSection : ITextSection
  {
  }
}
