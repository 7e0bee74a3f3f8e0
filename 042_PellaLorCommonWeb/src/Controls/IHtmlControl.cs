namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Marks an HTML control that the control managers of the sites find in the plug-in assemblies and answer by its name.
    /// </summary>
    public interface IHtmlControl
    {
    }
}
