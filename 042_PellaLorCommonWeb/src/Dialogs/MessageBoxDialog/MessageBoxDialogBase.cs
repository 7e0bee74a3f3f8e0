/*
 * Base for message box dialogs. Each kind gets its own dialog name, but all share the "messagebox"
 * template and an empty title. Subclasses supply only the footer buttons.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Web.Dialogs.MessageBoxDialog
{
    public abstract class MessageBoxDialogBase<TREQUESTCONTEXT> : BaseDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors and Destructors

        /// <summary>
        /// GetDialogName is evaluated before the base constructor runs, so an unknown kind throws
        /// before any templates are built.
        /// </summary>
        protected MessageBoxDialogBase(MessageBoxTypeEnum messageBoxType) : base(GetDialogName(messageBoxType), "messagebox")
        {
        }

        #endregion Constructors and Destructors

        #region Methods

        private static string GetDialogName(MessageBoxTypeEnum messageBoxType)
        {
            switch (messageBoxType)
            {
                case MessageBoxTypeEnum.Ok:
                    return ("messageboxok");

                case MessageBoxTypeEnum.OkCancel:
                    return ("messageboxokcancel");

                case MessageBoxTypeEnum.Cancel:
                    return ("messageboxcancel");

                case MessageBoxTypeEnum.YesNo:
                    return ("messageboxyesno");
            }
            // Reached for any value outside the four members, such as (MessageBoxTypeEnum)4.
            throw new ArgumentException("Unknown messageBoxType");
        }

        protected override String InitializeTitleTemplate(Int32 languageID)
        {
            return String.Empty;
        }

        #endregion Methods
        #region Constants

        protected enum MessageBoxTypeEnum : int
        {
            Ok, OkCancel, Cancel, YesNo
        }

        #endregion
        #region Overriden members

        public override SecurityTypeEnum RequiredSecurityType
        {
            // Read access without authentication, as with the error message dialog.
            get { return SecurityTypeEnum.Read; }
        }

        public override bool RequiresAuthentication
        {
            get { return false; }
        }

        #endregion
    }
}
