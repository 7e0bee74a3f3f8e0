// The content region of the master-page container (042's, which the container fills) that 045's plug-ins page, built here,
// names beside System.Web.UI.WebControls, as the older line's site takes it (build/PellaLor.Enterprise.Administration/LineNames.cs).
global using Content = PellaLor.Common.Web.Controls.Content;
