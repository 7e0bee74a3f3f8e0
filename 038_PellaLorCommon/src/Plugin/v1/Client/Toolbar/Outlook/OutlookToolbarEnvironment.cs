using System;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
    /// <summary>
    /// What the Outlook toolbar tells the filter administrations it shows: the language of its
    /// user interface, which the toolbar changes when the user picks another one.
    /// </summary>
    public sealed class OutlookToolbarEnvironment
    {
        private int _languageID;

        public OutlookToolbarEnvironment(int languageID)
        {
            _languageID = languageID;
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
