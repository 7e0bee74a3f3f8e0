/*
 * Extends the custom administration control with a policy GUID and a mail direction, both kept in
 * ViewState. It uses them to address plug-in method calls to the service for one policy and one
 * direction. It also builds a display name that appends the localized direction to the module's
 * full name.
 */
using System.Web.UI;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    public abstract class PolicyPluginAdministration<TSETTINGS> : CustomPluginAdministration<TSETTINGS> where TSETTINGS : class, ISettings
    {
        protected PolicyPluginAdministration() : base() { }

        protected PolicyPluginAdministration(TSETTINGS settings) 
            : base(settings) 
        {
        }

        public virtual string MailDirectionModuleFullName
        {
            get
            {
                int index = 0;
                // Maps the direction to its position in the text list: Inbound is 0, Outbound is 1
                // and InternalMail is 2. Any other value keeps index 0.
                switch (MailDirection)
                {
                    case MailDirectionEnum.Inbound:
                        index = 0;
                        break;
                    case MailDirectionEnum.Outbound:
                        index = 1;
                        break;
                    case MailDirectionEnum.InternalMail:
                        index = 2;
                        break;
                }

                // Example: with MailDirection Outbound, index 1 picks the second entry of text
                // list 201 in LanguageID's language. The result is ModuleFullName followed by that
                // entry in parentheses.
                return ModuleFullName + " (" + CommonPhrases.GetMultipleEntryText(LanguageID, 201)[index] + ")";
            }
        }

        public MailDirectionEnum MailDirection
        {
            get
            {
                object mailDirectionObject = ViewState["MailDirection"];

                // Inbound is the default when no direction was ever stored.
                if (mailDirectionObject == null)
                    return MailDirectionEnum.Inbound;

                return (MailDirectionEnum)mailDirectionObject;
            }
            set
            {
                ViewState["MailDirection"] = value;
            }
        }

        /// <summary>
        /// The policy whose settings of the plug-in the panel shows (Guid.Empty until the page sets it).
        /// </summary>
        public System.Guid PolicyGUID
        {
            get
            {
                object policyGuidObject = ViewState["PolicyGUID"];
                return policyGuidObject == null ? System.Guid.Empty : (System.Guid)policyGuidObject;
            }
            set
            {
                ViewState["PolicyGUID"] = value;
            }
        }

        /// <summary>
        /// Calls a method (one marked with PluginMethodInvokeTypeAttribute) of the plug-in of the policy and
        /// mail direction in the service, through the page's administration interface.
        /// </summary>
        protected object PolicyPluginMethodInvocation(string methodName, params object[] parameters)
        {
            // ModuleGUID must already be set on this request, since it is not kept in ViewState.
            // The call's result is returned unchanged as an object.
            return ServerInteraction.RemotingHandle.PolicyPluginMethodInvocation(PolicyGUID, ModuleGUID, MailDirection, methodName, parameters);
        }
    }
}
