using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.License;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;

using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration
{
	public class HelpAbout : SMTPBasePage, ISMTPTextSection
	{
		private const string			TEXT_SECTION										= "SMTPHelpAbout";
		private const int				TextIDPageTitle										= 1;
		private const int				TextIDPageDescription								= 2;

		protected ContentContainer		SFContainer;
		protected PellaLor.Common.Web.Controls.Content	MasterContent;

		protected override int			HelpID												{ get { return int.MinValue; } }

		private static readonly Guid	_pageGUID											= new Guid("{F3E06934-1633-4f98-8425-15660C09737D}");
		public override Guid			PageGUID											{ get { return _pageGUID; } }

		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			// Each text is looked up by ID, with the TEXT entry at the same index as fallback, and
			// is then formatted with the product name as its only argument.
			pageTitle = string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle]), "PellaLor Mail Gateway");
			pageDescription = string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription]), "PellaLor Mail Gateway");
		}

		/// <summary>
		/// Initializes the handling of translations stored in database.
		/// </summary>
		/// <param name="textSection">Text section name.</param>
		/// <param name="textList">Strings holding text with ID values corresponding to index in the array.</param>
		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = TEXT_SECTION;
			textList = TEXT;
		}

		protected override PageAccessListEnum PageAccessList										{ get { return PageAccessListEnum.ByLocation; } }

		private static readonly string[] TEXT = new string[]
		{
			/* 00*/ "Help :: About",
			/* 01*/ "About |SOLUTION NAME|",
			/* 02*/ "List of credits and other information information about |SOLUTION NAME|"
		};

		/// <summary>
		/// Handles the Load event of the MasterPage. Initializes and renders page.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			// Text ID 0 is the content title, which is why TEXT keeps each array index equal to
			// its ID.
			_ctrlContentTitle.Initialize(TextResource.GetText(this.LanguageID, TEXT_SECTION, 0, TEXT[0]), HelpID, LanguageID);
		}

		private static readonly string[] TEXT_NO_TRANSLATION = 
		{
			/* 00*/ "(c) 2008-|CURRENTYEAR| |PELLALOR_COMPANY| - All rights reserved|BR|" +
						"Microsoft is a registered trademark of Microsoft Corporation in the United States and/or other countries|BR|" +
						"|BR||MICROSOFT GOLD PARTNER||VERITEST CERTIFIED|"
		};
		protected override void CreateChildControls()
		{
			// Set label
			_lblStaticHelpAboutTitle.Text = "PellaLor Mail Gateway";

			// Build information
			StringBuilder sb = new StringBuilder(4096);
			// Arguments fill the prepared text by position: the current year, the company name,
			// two line-break pairs, the linked logo, a longer break and an empty last value. A
			// format item without a matching argument makes AppendFormat throw FormatException.
			sb.AppendFormat(
				TextResource.PrepareText(TEXT_NO_TRANSLATION[0]),
				DateTime.Now.Year,
				"PellaLor ApS",
				"<br/><br/>",
				"<br/><br/>",
				"<a href=\"" + GotoPageManager.GetUrl("SFSMTP", LanguageID) + "\" target=\"_blank\"><img src=\"images/GoldLogo.jpg\" style=\"border-width:0px;\" hspace=\"40\"/></a>",
				"<br/><br/><br/><br/>",
				// the text's last name, VERITEST CERTIFIED: no value stands for it (the site holds no such mark), so it is empty
				string.Empty);


			foreach (string line in SMTPAdministrationFactory.Current.GetExternalLicenseText())
			{
				sb.Append(TextResource.HTMLFormatText(line));
				sb.Append("<br/><br/>");
			}
			_lblStaticHelpAboutInformation.Text = sb.ToString();
			base.CreateChildControls();
		}
		protected ContentTitleControl _ctrlContentTitle;
		protected System.Web.UI.WebControls.Label _lblStaticHelpAboutTitle;
		protected System.Web.UI.LiteralControl _lblStaticHelpAboutInformation;
	}
}
