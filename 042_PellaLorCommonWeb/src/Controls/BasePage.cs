/*
 * Base page that chooses a language id during init and keeps it in a long-lived cookie.
 * LoadLanguageID runs before the base OnInit, so derived pages already see the id. A langid query
 * value wins and is written back to the cookie. Otherwise an existing cookie value is used without
 * resending it. Otherwise the subclass default is applied and stored in the cookie.
 */
using System;
using System.Web;
using PellaLor.Common.Web.Controls.ViewState;

namespace PellaLor.Common.Web.Controls
{
	/// <summary>
	/// Summary description for BasePage.
	/// </summary>
	public abstract class BasePage : ViewStateEnabledPage
	{
		#region Constants and Readonly fields

		private const string COOKIENAME_LANGUAGE = "SFLanguageID";

		#endregion

		#region Constructors

		/// <summary>
		/// Initial value held until LoadLanguageID replaces it.
		/// </summary>
		private int _languageID = 2057;

		protected BasePage()
		{
		}
		#endregion

		#region Properties

		public int LanguageID
		{
			get { return _languageID; }
			set
			{
				_languageID = value;
				HttpCookie cookieLanguage = new HttpCookie(COOKIENAME_LANGUAGE, Convert.ToString(_languageID));
				// DateTime.MaxValue gives the cookie a far-future expiry.
				cookieLanguage.Expires = DateTime.MaxValue;
				Page.Response.Cookies.Add(cookieLanguage);
			}
		}

		#endregion

		#region Methods (Functions)

		protected override void OnInit(EventArgs e)
		{
			LoadLanguageID();

			base.OnInit(e);
		}

		protected abstract int GetDefaultLanguageID();

		private void LoadLanguageID()
		{
			string requestLanguageID = Page.Request.QueryString["langid"];
			object obj = requestLanguageID;
			if (requestLanguageID != null)
			{
				// Going through the property also rewrites the cookie; a non-numeric langid makes
				// Convert.ToInt32 throw.
				LanguageID = Convert.ToInt32(obj);
				return;
			}
			else if (HttpContext.Current.Request.Cookies[COOKIENAME_LANGUAGE] != null)
			{
				// Assigns the field directly, so a value that came from the cookie is not sent
				// back.
				_languageID = Convert.ToInt32(HttpContext.Current.Request.Cookies[COOKIENAME_LANGUAGE].Value);
				return;
			} 

			LanguageID = GetDefaultLanguageID();
		}
		#endregion
	}
}
