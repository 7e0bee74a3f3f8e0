/*
 * Callback that receives a mail, its user and the filter reason, and yields a replacement mail
 * through an out parameter.
 */
#region Imports

using System;
using PellaLor.Common.Plugin.v1.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    public delegate bool MailFilterEmailManipulationHandler(IPluginMail originalEmail, IPluginUser user, String filterResultReason, out IPluginMail manipulatedEmail);
}
