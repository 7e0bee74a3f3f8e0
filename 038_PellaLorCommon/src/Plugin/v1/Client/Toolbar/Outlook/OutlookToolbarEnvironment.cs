using System;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
    /// <summary>
    /// What the Outlook toolbar tells the filter administrations it shows: the language of its
    /// user interface, which the toolbar changes when the user picks another one, and the folder
    /// of its resources (images such as the language flags).
    /// </summary>
    public sealed class OutlookToolbarEnvironment
    {
        private int _languageID;
        private string _resourcePath = Configuration.ResourcesPath;

        public OutlookToolbarEnvironment(int languageID)
        {
            _languageID = languageID;
        }

        /// <summary>
        /// The folder of the toolbar's resources; the product's resources folder unless the toolbar
        /// names its own.
        /// </summary>
        public string ResourcePath
        {
            get { return _resourcePath; }
            set { _resourcePath = value; }
        }

        /// <summary>
        /// The language (LCID) of the toolbar; setting another one raises <see cref="LanguageIDChanged"/>.
        /// </summary>
        public int LanguageID
        {
            get { return _languageID; }
            set
            {
                if (_languageID != value)
                {
                    _languageID = value;
                    EventHandler handler = LanguageIDChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler LanguageIDChanged;
    }
}
