namespace PellaLor.Common.Resources.Text
{
    /// <summary>
    /// Marks a class that holds a section of texts read through TextResource by section name and
    /// text number.
    /// </summary>
    public interface ITextSection
    {
    }
}
