namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the contact page and the contact sales and support dialogs.
    /// </summary>
    internal sealed class EnterpriseHelpSupportTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseHelpSupport";
#endregion TEXT_SECTION

#region TEXT Ids
        internal const int Resource_ContactPageText = 1;
        internal const int Resource_HeadlineSales = 3;
        internal const int Resource_Sales = Resource_HeadlineSales;
        internal const int Resource_HeadlineSupport = 5;
        internal const int Resource_Support = Resource_HeadlineSupport;
        internal const int Resource_ContactSalesText = 9;
        internal const int Resource_WhatToSend1 = 10;
        internal const int Resource_WhatToSend2 = 11;
        internal const int Resource_ContactSupportText = 12;
        internal const int Resource_LookInManual = 13;
#endregion TEXT Ids

        private EnterpriseHelpSupportTextResources()
        {
        }

        /// <summary>
        /// textID must be a valid index into TEXT, otherwise the array lookup throws.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == Resource_ContactPageText)
            {
                // Break, product name, break.
                text = string.Format(text, "<br/><br/>", WhitelabelConfiguration.ProductName, "<br/><br/>");
            }

            return text;
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 */
		"",

	/* 1 - Resource_ContactPageText */
		"PellaLor has a large and dedicated sales and support department. We will gladly help you by answering any questions you might have - or help you correct any technical issues you might have encountered. Everything is of course free of charge.|BR|Our support department has great experience with Microsoft Windows and other server related issues - and will be able to fix almost all technical issues in regards to |PRODUCTNAME| at no cost for our customers.|BR|Our sales department will be able to answer all your questions regarding purchase of licenses and/or products and services.",

	/* 2 */
		"",

	/* 3 - Resource_HeadlineSales, Resource_Sales */
		"Contact PellaLor sales",

	/* 4 */
		"",

	/* 5 - Resource_HeadlineSupport, Resource_Support */
		"Contact PellaLor support",

	/* 6 */
		"",

	/* 7 */
		"",

	/* 8 */
		"",

	/* 9 - Resource_ContactSalesText */
		"Our sales department will gladly answer your questions about licenses, products and services.",

	/* 10 - Resource_WhatToSend1 */
		"You can reach us by e-mail or telephone",

	/* 11 - Resource_WhatToSend2 */
		"Please state your user ID when you contact us",

	/* 12 - Resource_ContactSupportText */
		"Our support department will gladly help you with any technical issue you might have encountered.",

	/* 13 - Resource_LookInManual */
		"Many questions are answered in the manual, so please look there first."
        };
    }
}
