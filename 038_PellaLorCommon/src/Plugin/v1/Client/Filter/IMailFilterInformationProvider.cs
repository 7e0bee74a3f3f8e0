#region Imports

using System;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// What the host and the administration learn of a mail filter without creating it: its title,
    /// description, default order, the results it may produce and its default settings.
    /// </summary>
    public interface IMailFilterInformationProvider
    {
        MailDirectionEnum MailDirection { get; }

        Guid FilterGuid { get; }

        int DefaultFilterOrder { get; }

        MailFilterProcessingResultTypeEnum ProcessingResultTypes { get; }

        string GetMailFilterTitle(int languageID);

        string GetMailFilterDescription(int languageID);

        IMailFilterSettings CreateDefaultGlobalSettings();

        IMailFilterUserSettings CreateDefaultUserSettings();
    }
}
