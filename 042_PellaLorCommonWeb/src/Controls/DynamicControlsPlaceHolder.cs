using System.Resources;

using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Rebuilds a section of dynamic controls on every request. The previous section,
    /// LastControlSectionID, is recreated in CreateChildControls so its state can load. A newly
    /// chosen CurrentControlSectionID replaces it when EnsureChildControls runs.
    /// </summary>
    public class DynamicControlsPlaceHolder : Control
    {
        #region ControlSectionType enum

        protected enum ControlSectionType : byte
        {
            Existing,
            New,
            // the names the SMTP edition's dialogs give the sections: the one shown again on a postback, and a
            // section new to the place holder (a plug-in chosen anew), whose settings they load again
            PlaceHolder = Existing,
            Sub = New,
            PolicyActionSection = New,
            // the names the enterprise administration's older configure dialogs give the section of a plug-in's administration control built anew,
            // whose settings they read again
            AdminControl = New,
            Child = New,
            Control = New,
            SectionNeedsRebuild = New
        }

        #endregion

        #region Constructor

        public DynamicControlsPlaceHolder()
        {
        }

        #endregion

        #region Properties

        public virtual string LastControlSectionID
        {
            get
            {
                return ViewState["LastControlSectionID"] as string;
            }
            set
            {
                ViewState["LastControlSectionID"] = value;                
            }
        }

        public virtual string CurrentControlSectionID
        {
            get
            {
                return ViewState["CurrentControlSectionID"] as string;
            }
            set
            {
                ViewState["CurrentControlSectionID"] = value;
            }
        }

        #endregion

        #region CreateChildControls Methods

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            CreateExistingDynamicControls();

            ChildControlsCreated = true;
        }

        protected virtual void CreateExistingDynamicControls()
        {
            if (LastControlSectionID != null)
            {
                CreateDynamicControls(LastControlSectionID, ControlSectionType.Existing);
            }
        }

        #endregion

        #region EnsureChildControls Methods

        protected virtual void CreateNewDynamicControls()
        {
            if (CurrentControlSectionID != null)
            {
                // Only a change of section clears and rebuilds. The same id again leaves the
                // existing controls and their state in place.
                if (LastControlSectionID != CurrentControlSectionID)
                {
                    Controls.Clear();

                    CreateDynamicControls(CurrentControlSectionID, ControlSectionType.New);
                }

                // Recording the id stops another EnsureChildControls call from rebuilding. The
                // view-state value tells the next request which section to recreate.
                LastControlSectionID = CurrentControlSectionID;
            }
        }

        /// <summary>
        /// Override to add a section's controls. The type says whether they are recreated from the
        /// previous request or built fresh.
        /// </summary>
        protected virtual void CreateDynamicControls(string controlSectionID, ControlSectionType controlSectionType)
        {
        }

        protected override void EnsureChildControls()
        {
            // The base call runs CreateChildControls only once, so the existing section is rebuilt
            // before any switch to a new one.
            base.EnsureChildControls();

            CreateNewDynamicControls();
        }

        #endregion
    }
}
