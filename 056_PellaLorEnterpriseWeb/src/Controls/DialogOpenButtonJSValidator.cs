/*
 * Adds a client-side validator to a DialogOpenButton. GetOnClickJSScript wraps the
 * ClientSideJSValidator text in a function named after the control's ID and registers it once per
 * page. The returned script posts back (optionally after the wait dialog) when that function
 * returns true, and otherwise runs the base class's click script.
 */
#region Using Directives
using System;
using System.Web;
using System.Security.Cryptography;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
#endregion

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// DialogOpenButton 
	/// that can be configured to call a js validator function 
	/// which must return true or false to validate or not
	/// </summary>
	public class DialogOpenButtonJSValidator : DialogOpenButton
	{
		private string _jsValidator = null;

		public DialogOpenButtonJSValidator()
		{
		}
		public string ClientSideJSValidator
		{
			get
			{
				return _jsValidator;
			}
			set
			{
				_jsValidator = value;
			}
		}

		/// <summary>
		/// Throws when no validator is set. The text becomes the function body verbatim, so it must
		/// return the result itself. For example, ID "Save" gives DialogOpenValidatorSave().
		/// </summary>
		protected override string GetOnClickJSScript()
		{
			if(_jsValidator==null)
				throw new ArgumentNullException("ClientSideJSValidator");

			string validateFnName = "DialogOpenValidator" + ID + "()";
			string jsValFnScript = "<script language=\"JavaScript\"><!--\nfunction " + validateFnName + "{" + _jsValidator + "}\n// -->\n</script>";
			
			string retStr = " if(" + validateFnName + "){" + (ShowWaitDialog ? String.Format("OnButtonClickWaitDialog('{1}');javascript:{0};", Page.GetPostBackEventReference(this, ViewStateCommandArgument), ClientID) : Page.GetPostBackEventReference(this, ViewStateCommandArgument)) +";return true;} else {" + base.GetOnClickJSScript() +"}"; 

			if(!ASPNetHelper.IsClientScriptBlockRegistered(Page, validateFnName))
			{
				ASPNetHelper.RegisterClientScriptBlock(Page, validateFnName, jsValFnScript);
			}
			return retStr;
		}
	}
}
