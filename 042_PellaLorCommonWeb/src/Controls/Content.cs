using System.Web.UI;
using System.Web.UI.WebControls;
namespace PellaLor.Common.Web.Controls {
    /// <summary>
    /// Class that acts as a container for a control or other html content.
    /// The class is useful when using content placeholders in a template page.
    /// </summary>
    [ToolboxData("<{0}:Content width=300 height=100 runat=server></{0}:Content>")]
    public sealed class Content : PlaceHolder {
        /// <summary>
        /// Set from within the assembly; until then TemplateSourceDirectory returns null.
        /// </summary>
        internal string _templateSourceDirectory;

        /// <summary>
        /// Retrieves the url of the directory containing the original
        /// CONTENT control, and is used to fix the media lib browser and editor button 
        /// urls. 
        /// </summary>
        public override string TemplateSourceDirectory {
            // Returns the stored directory of the original control rather than the base value, so
            // relative urls resolve against that directory.
            get {
                return _templateSourceDirectory;
            }
        }
    }
}
