using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.IO;
namespace PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook
{
    public partial class UICheckboxFlag : BasePluginOutlookAdministration
    {
        #region MEMBER VARIABLES

        private uint _lcid;
        private Image _image;
        private readonly LanguageFilterOutlookAdministration _parent;
        #endregion

        #region CONSTRUCTORS
        private UICheckboxFlag()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UICheckboxFlag"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public UICheckboxFlag(LanguageFilterOutlookAdministration parent)
        {
            InitializeComponent();
            this._parent = parent;
        }
        #endregion
        
        #region PROTECTED METHODS
        /// <summary>
        /// Called after ToolbarEnvironment has changed and the language ID has been changed.
        /// </summary>
        /// 
        /// <param name="newLanguageID"></param>
        protected override void OnLanguageIDChanged(int newLanguageID)
        {
            SuspendLayout();

            //base handles all nested GUI administration instances and changes their language
            base.OnLanguageIDChanged(newLanguageID);

            SetTextResource(newLanguageID);

            ResumeLayout();
        }

        /// <summary>
        /// Sets the text resource.
        /// </summary>
        private void SetTextResource()
        {
            SetTextResource(ToolbarEnvironment.LanguageID);
        }

        /// <summary>
        /// Sets the text resource.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        private void SetTextResource(int languageID)
        {
            _chkFlag.Text = TextResource.GetLanguageNameTranslated(languageID, (TextResource.LCIDEnum)Convert.ToInt32(_lcid));
        }
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Gets or sets the LCID.
        /// </summary>
        /// <value>The LCID.</value>
        public uint LCID
        {
            get { return this._lcid; }
            set
            {
                this._lcid = value;

                if (this._image != null)
                {
                    this._image.Dispose();
                    this._image = null;
                    this._picFlag.Image = null;
                }

                string flagResourceFilename = ResourcePathDefinitions.GetFlagResource(Convert.ToInt32(this._lcid));
                if (!String.IsNullOrEmpty(flagResourceFilename))
                {
                    flagResourceFilename = Path.Combine(
                        path1 : ToolbarEnvironment.ResourcePath,
                        path2 : "SolutionSpecific/SFSMTP/" + 5 + "/img/toolbar/outlook/Flags/" + flagResourceFilename);

                    if (FileHelper.FileExists(flagResourceFilename))
                    {
                        this._image = new Bitmap(flagResourceFilename);
                        if (this._image != null)
                        {
                            Image imageToDispose = this._picFlag.Image;
                            this._picFlag.Image = null;
                            if (imageToDispose != null)
                            {
                                imageToDispose.Dispose();
                                imageToDispose = null;
                            }
                            this._picFlag.Image = this._image;
                        }
                    }
                }
                this.SetTextResource();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="UICheckboxFlag"/> is checked.
        /// </summary>
        /// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
        public bool Checked
        {
            get { return this._chkFlag.Checked; }
            set { this._chkFlag.Checked = value; }
        }
        #endregion
        #region EVENT HANDLER


        private void _chkFlag_Click(object sender, EventArgs e)
        {
            this._parent.DataChanged = true;
        }
        #endregion


    }
}
