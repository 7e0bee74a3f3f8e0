/*
 * Lets the user pick a time zone from an auto-posting drop-down list. The chosen TimeZoneTypeEnum
 * is kept in ViewState; setting it rebuilds the list with that zone selected, and a selection
 * change posts back and sets it from the list value. On the first render, while the list is still
 * empty, it is filled with the stored zone or, if none is stored, with TimeZoneEx's current zone.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Web.Controls
{
    public sealed class TimeZoneSelector : BaseControl
    {
        #region Public Constructors

        public TimeZoneSelector()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// An empty list means it has not been filled yet.
        /// </summary>
        private bool IsFirstCall
        {
            get
            {
                EnsureChildControls();
                return _ddlTimeZones.Items.Count == 0;
            }
        }

        public TimeZoneTypeEnum TimeZoneType
        {
            get
            {
                object timeZoneType = ViewState["tz"];
                if (timeZoneType == null)
                {
                    // With nothing stored, the current zone is written through the setter, which
                    // also stores it and fills the list.
                    TimeZoneTypeEnum currentTimeZone = TimeZoneEx.CurrentTimeZone.TimeZoneType;
                    TimeZoneType = currentTimeZone;

                    return currentTimeZone;
                }

                return (TimeZoneTypeEnum)timeZoneType;
            }
            set
            {
                ViewState["tz"] = value;

                SetTimeZones(value);
            }
        }

        #endregion

        #region Public Methods

        #endregion

        #region Private or Protected Methods

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _ddlTimeZones = new DropDownList();
            _ddlTimeZones.ID = "_ddlTimeZones";
            _ddlTimeZones.AutoPostBack = true;
            _ddlTimeZones.SelectedIndexChanged += _ddlTimeZones_SelectedIndexChanged;

            Controls.Add(_ddlTimeZones);
        }

        private void _ddlTimeZones_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Item values are the enum's integer values as strings, so value "3" becomes
            // (TimeZoneTypeEnum)3.
            TimeZoneTypeEnum timeZoneType = (TimeZoneTypeEnum)Convert.ToInt32(_ddlTimeZones.SelectedValue);
            TimeZoneType = timeZoneType;
        }

        private void SetTimeZones(TimeZoneTypeEnum currentTimeZone)
        {
            EnsureChildControls();

            _ddlTimeZones.Items.Clear();

            // The cast requires GetTimeZones to return a List<TimeZoneEx>; the list is cleared
            // first so items are not duplicated.
            foreach (var tz in (List<TimeZoneEx>)TimeZoneEx.GetTimeZones())
            {
                ListItem li = new ListItem(tz.GetText(LanguageID), ((int)tz.TimeZoneType).ToString());
                if (tz.TimeZoneType == currentTimeZone)
                {
                    li.Selected = true;
                }

                _ddlTimeZones.Items.Add(li);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (IsFirstCall)
            {
                SetTimeZones(TimeZoneType);
            }
        }

        #endregion

        #region member variables
        /// <summary>
        /// Null until EnsureChildControls has run CreateChildControls.
        /// </summary>
        public DropDownList _ddlTimeZones;
        #endregion

    }
}
