extern alias Enterprise;
// The names that both lines hold and that the older site's files name without a namespace: the site references the older
// line's library and PellaLor.Common.dll, so each takes the copy of its own line here. The texts of the older line come from
// its own resources (023's ResourceExtractor, PellaLor.Enterprise.Resources); 056's image button was joined into
// PellaLor.Common.Web.Controls (042), where the site's pages, grids and the filters' controls find it.
global using ResourceExtractor = PellaLor.Enterprise.Resources.ResourceExtractor;
global using ExImageButton = PellaLor.Common.Web.Controls.ExImageButton;
// The master-page container and its content regions of the older pages: 042's (045's copy of Content stays out for 042's,
// which the container fills). The older pages' tab control is 045's own TabCtrl (EventHandler clicks), built here.
global using ContentContainer = PellaLor.Common.Web.Controls.ContentContainer;
global using Content = PellaLor.Common.Web.Controls.Content;
global using TabCtrl = PellaLor.Enterprise.Administration.Controls.TabCtrl;
// The line's installation details (044's of the same name are the new line's).
global using InstallationDetails = Enterprise::PellaLor.Enterprise.Data.InstallationDetails;
