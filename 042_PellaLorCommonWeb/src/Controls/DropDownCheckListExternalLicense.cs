/*
 * Supplies a fixed license notice for an external UI component through IExternalLicense; a |BR|
 * marker separates its two parts.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Controls
{
    public struct DropDownCheckListExternalLicense : IExternalLicense
    {
        #region IExternalLicense Members

        public string LicenseText
        {
            get
            {
                return "This product uses UI.DropDownCheckList|BR|UI.DropDownCheckList is Copyright (c) 2008-2009 Alex Sample and licensed under MIT";
            }
        }

        #endregion
    }
}
