/*
 * Holds one sub-entry of a menu section for the menu JSON. It stores its page name, translated
 * title and URL as taken from a SubMenu node of MenuDefinition.xml. BuildMenu creates one only
 * when the caller's security type passes that node's AccessList.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.WebMethods.Menu.JSON
{
#pragma warning disable 1591
    internal sealed class SubMenuData : IJSONWritableObject
    {

        private readonly String _pageName;
        private readonly String _title;
        private readonly String _url;

        /// <summary>
        /// The page name keeps its XML casing here, whereas GetMenuHtml lower-cases it.
        /// </summary>
        internal SubMenuData(String pageName, String title, String url)
        {
            _pageName = pageName;
            _title = title;
            _url = url;
        }

        #region IJSONWritableObject Members

        /// <summary>
        /// Writes pageName, title and url in that order, using camelCase keys like MenuData.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("pageName", _pageName, true),
                writer.CreateAttributeSerializer("title", _title, true),
                writer.CreateAttributeSerializer("url", _url, true)
                );
        }
        #endregion IJSONWritableObject Members
    }

#pragma warning restore 1591
}
