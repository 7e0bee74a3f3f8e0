using System;
using System.Collections;
using System.Web;
using System.Web.UI;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// The content of a page laid into a master page: a user control (<see cref="MasterPageFile"/>) that holds
    /// a <see cref="Region"/> for each <see cref="Content"/> of the page, found by the content's ID.
    /// </summary>
    public class ContentContainer : Control, INamingContainer
    {
        private string _masterPageFile;
        private readonly ArrayList _contents = new ArrayList();

        /// <summary>
        /// The virtual path of the user control that is the master page (for example "~/PellaLorMaster.ascx").
        /// </summary>
        public string MasterPageFile
        {
            get { return _masterPageFile; }
            set { _masterPageFile = value; }
        }

        /// <summary>
        /// Keeps the contents apart: they are laid into the master page's regions when the container is initialized.
        /// </summary>
        protected override void AddParsedSubObject(object obj)
        {
            Content content = obj as Content;
            if (content != null)
            {
                _contents.Add(content);
            }
        }

        /// <summary>
        /// Loads the master page and lays each content into the region of its ID.
        /// </summary>
        /// <exception cref="HttpException">The master page has no region for a content.</exception>
        protected override void OnInit(EventArgs e)
        {
            Control master = Page.LoadControl(_masterPageFile);
            master.ID = "Master";
            Controls.Add(master);
            foreach (Content content in _contents)
            {
                Control region = master.FindControl(content.ID);
                if (region == null)
                {
                    throw new HttpException("The master page " + _masterPageFile + " has no region " + content.ID);
                }
                content._templateSourceDirectory = TemplateSourceDirectory;
                region.Controls.Clear();
                region.Controls.Add(content);
            }
            base.OnInit(e);
        }
    }
}
