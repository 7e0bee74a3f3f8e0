/*
 * Hosts the language filter's per-user settings page by handing all settings work to a shared
 * LanguageFilterCommonAdministrationCtrl, created with this control as host and the
 * LanguageFilterUserSettings type. The shared control reads stored settings through
 * CommonAdministrationPluginSettings and the language through the explicit interface LanguageID.
 * This class returns the shared control's settings as its own PluginSettings, and forwards
 * initialisation and enable state to it.
 */
using System.Web.UI;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Language.Web
{
    public sealed class LanguageFilterUserSettingsAdministration : MailFilterUserSettingsAdministration, ILanguageFilterCommonAdministrationHost
    {
        public LanguageFilterUserSettingsAdministration()
        {
        }

        public LanguageFilterUserSettingsAdministration(ISettings settings)
            : base(settings)
        {
        }

        public ISettings CommonAdministrationPluginSettings
        {
            // Falls back to a fresh LanguageFilterUserSettings when nothing is stored, so the
            // shared control always gets settings to display.
            get { return base.PluginSettings ?? CreateDefaultSettings(); }
        }

        public override ISettings PluginSettings
        {
            get
            {
                EnsureChildControls();
                // The settings come from the shared control, which holds the edited form values,
                // so it must be built first.
                return _commonCtrl.PluginSettings;
            }
            set { base.PluginSettings = value; }
        }

        protected override ISettings CreateDefaultSettings()
        {
            return new LanguageFilterUserSettings();
        }

        private LanguageFilterCommonAdministrationCtrl _commonCtrl;

        public override string ModuleDescription
        {
            get { return LanguageFilterTextResource.GetText(LanguageID, LanguageFilterTextResource.Phrase.TheLanguageFilterDetectsUnwantedLanguageInIncomingMail); }
        }

        public override string ModuleFullName
        {
            get { return LanguageFilterTextResource.GetText(LanguageID, LanguageFilterTextResource.Phrase.TheLanguageFilter); }
        }

        public override string ModuleShortName
        {
            get { return ModuleFullName; }
        }

        #region | Create Child Controls |

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _commonCtrl = new LanguageFilterCommonAdministrationCtrl(this, typeof(LanguageFilterUserSettings));
            _commonCtrl.ID = "_commonCtrl";
            Controls.Add(_commonCtrl);
        }
        #endregion

        #region | Initialize |

        protected override void OnInitializePluginControl()
        {
            EnsureChildControls();
            // Initialisation is delegated to the shared control once it has been built.
            _commonCtrl.OnInitializePluginControl();
        }
        #endregion

        #region | Set Control status |

        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            EnsureChildControls();
            // Mailbox owners may edit their own settings even when administration is otherwise not
            // allowed.
            _commonCtrl.SetControlAdministrationStatus(administrationAllowed || IsMailboxOwner);
        }
        #endregion

        #region | Valiedate Settings |

        public override bool ValidateSettings()
        {
            return true;
        }
        #endregion

        #region | ILanguageFilterCommonAdministrationHost Members |

        // I put these here because we wanted the ILanguageFilterCommonAdministrationHost, and its LanguageID to be public but we wanted the base.LanguageID not to show up in intellisense what we generate everything.

        int ILanguageFilterCommonAdministrationHost.LanguageID
        {
            // Reads and writes the base class value, so the host and this control share one
            // language setting.
            get { return base.LanguageID; }
            set { base.LanguageID = value; }
        }
        #endregion
    }
}
