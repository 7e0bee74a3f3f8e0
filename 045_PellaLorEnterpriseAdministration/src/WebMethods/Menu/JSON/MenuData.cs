/*
 * Holds one top-level menu section for the menu JSON, with its sub-entries. BuildMenu creates it,
 * fills SubMenues with the entries the caller may see, and caches it. It is written out with
 * camelCase keys.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.WebMethods.Menu.JSON
{
#pragma warning disable 1591
    internal sealed class MenuData : IJSONWritableObject
    {

        private readonly String _sectionName;
        private readonly String _title;
        private readonly String _iconClass;
        private readonly List<SubMenuData> _subMenues;
        /// <summary>
        /// iconClass is null when the XML section has no IconClass node.
        /// </summary>
        internal MenuData(String sectionName, String title, String iconClass)
        {
            _sectionName = sectionName;
            _title = title;
            _iconClass = iconClass;
            _subMenues = new List<SubMenuData>();
        }

        /// <summary>
        /// Exposes the list itself, so callers add entries directly. BuildMenu does this before the
        /// object is cached.
        /// </summary>
        internal List<SubMenuData> SubMenues { get { return _subMenues; } }

        #region IJSONWritableObject Members

        /// <summary>
        /// The nested sub-entries serialize through SubMenuData.JsonSerialize.
        /// </summary>
        public void JsonSerialize(PellaLor.Common.IO.Serialization.JSON.JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("sectionName", _sectionName, true),
                writer.CreateAttributeSerializer("title", _title, true),
                writer.CreateAttributeSerializer("iconClass", _iconClass, true),
                writer.CreateAttributeSerializer("subMenues", _subMenues, true)
                );
        }
        #endregion IJSONWritableObject Members
    }


#pragma warning restore 1591
}
