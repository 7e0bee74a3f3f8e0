// The controls of the older administration site that the filters' administration controls (*Admin.cs) place: 056's dialog
// controls and the image button (joined into 042's PellaLor.Common.Web.Controls), built in PellaLor.Common.dll. That library
// is referenced under the alias Common only, so the new line's names (IModule ...) stay out of the filters' engine code.
extern alias Common;
global using ExImageButton = Common::PellaLor.Common.Web.Controls.ExImageButton;
global using DialogOpenButtonJSValidator = Common::PellaLor.Enterprise.Web.Controls.DialogOpenButtonJSValidator;
global using DialogMessageBox = Common::PellaLor.Enterprise.Web.Controls.DialogMessageBox;
global using DialogResultEventArgs = Common::PellaLor.Enterprise.Web.Controls.DialogResultEventArgs;
global using DialogResultEventHandler = Common::PellaLor.Enterprise.Web.Controls.DialogResultEventHandler;
