/*
 * Holds one selectable language for the menu JSON. It writes its LCID, a flag CSS class derived
 * from that LCID, and its display name. The name is supplied already translated by
 * MenuResponseData.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.Resources;

namespace PellaLor.Enterprise.Administration.WebMethods.Menu.JSON
{
#pragma warning disable 1591
    public sealed class LanguageData : IJSONWritableObject
    {
        private readonly Int32 _lcid;
        private readonly String _name;

        internal LanguageData(Int32 lcid, String name)
        {
            _lcid = lcid;
            _name = name;
        }

        #region IJSONWritableObject Members

        /// <summary>
        /// The icon class is looked up at serialization time, not stored.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("LCID", _lcid, true),
                writer.CreateAttributeSerializer("Icon", (FlagResourceHelper.GetFlagCssResource(_lcid)), true),
                writer.CreateAttributeSerializer("Name", _name, true));
        }
        #endregion IJSONWritableObject Members

    }
#pragma warning restore 1591
}
