// The names 045's older plug-in administration screens (PluginAdministrationHelper, the repeaters and configure dialogs) give
// the plug-ins' administration controls: the non-generic bases of an older generation are the current generic ones over
// ISettings, which every panel of the plug-ins (MailFilterAdministration, PolicyActionAdministration,
// PluginServiceAdministration, PluginPageControl, MailFilterUserSettingsAdministration) derives from; the user group dialog's
// policy panels are the current PolicyPluginAdministration's.
global using BasePluginAdministration = PellaLor.Common.Plugin.v1.Client.Web.Controls.BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
global using CustomPluginAdministration = PellaLor.Common.Plugin.v1.Client.Web.Controls.CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
global using PolicyPluginAdministration = PellaLor.Common.Plugin.v1.Client.Web.Controls.PolicyPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
// Their PolicyAction.PolicyActionTypeEnum is the enum of the policy actions' namespace.
global using PolicyAction = PellaLor.Common.Policy.PolicyAction;

