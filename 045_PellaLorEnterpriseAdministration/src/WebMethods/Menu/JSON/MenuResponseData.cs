/*
 * Forms the root JSON object of the "menu" web method. It holds the cached, filtered section list,
 * the available languages with names translated into the caller's language, and the HasAccount
 * flag. The product name is added during serialization. A new instance is built for every
 * response, while the section list it wraps may be shared through the handler's cache.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.WebMethods.Menu.JSON
{
#pragma warning disable 1591
    public sealed class MenuResponseData : IJSONWritableObject
    {

        private readonly List<MenuData> _menuList;
        private readonly List<LanguageData> _languageList;
        private readonly Boolean _hasAccount;
        /// <summary>
        /// hasAccount is false for the solution administrator, as passed by BuildMenu.
        /// </summary>
        internal MenuResponseData(List<MenuData> menuList, Int32 languageID, Boolean hasAccount)
        {
            _menuList = menuList;
            _hasAccount = hasAccount;
            // Sized to the language count, since one LanguageData is added per available language.
            _languageList = new List<LanguageData>(TextResource.AvailableLanguages.Length);

            foreach (Int32 lcid in TextResource.AvailableLanguages)
            {
                _languageList.Add(new LanguageData(lcid, TextResource.GetLanguageNameTranslated(languageID, (TextResource.LCIDEnum)lcid)));
            }
        }


        #region IJSONWritableObject Members

        /// <summary>
        /// Keys here are PascalCase, unlike the camelCase keys of the nested section and sub-entry
        /// objects.
        /// </summary>
        public void JsonSerialize(PellaLor.Common.IO.Serialization.JSON.JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("MenuList", _menuList, true),
                writer.CreateAttributeSerializer("Languages", _languageList, true),
                writer.CreateAttributeSerializer("HasAccount", _hasAccount, true),
                writer.CreateAttributeSerializer("SolutionName", Common.WhitelabelConfiguration.ProductName, true));
        }
        #endregion
    }


#pragma warning restore 1591
}
