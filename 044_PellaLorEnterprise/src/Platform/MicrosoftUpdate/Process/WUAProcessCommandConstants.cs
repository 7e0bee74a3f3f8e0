/*
 * Maps the first character of a command line to a WUAProcessCommandEnum value, using the
 * single-digit char codes declared here; the rest of the line is not read.
 */
using System;
using PellaLor.Common.Platform.IPC.Server;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
    internal static class WUAProcessCommandConstants
    {
        internal const char GET_UPDATE_LIST = '1';
        internal const char IS_MICROSOFT_UPDATE_SUPPORTED = '2';
        internal const char GET_IS_MICROSOFT_UPDATE_ENABLED = '3';
        internal const char SET_IS_MICROSOFT_UPDATE_ENABLED = '4';
        internal const char ERROR_OCCURRED = '9';

        /// <summary>
        /// The line must be non-empty, because line[0] is read without a check. For example,
        /// "4true" gives SetIsMicrosoftUpdateEnabled.
        /// </summary>
        internal static WUAProcessCommandEnum GetCommand(string line)
        {
            switch (line[0])
            {
                case GET_UPDATE_LIST:
                    return WUAProcessCommandEnum.GetUpdateList;
                case IS_MICROSOFT_UPDATE_SUPPORTED:
                    return WUAProcessCommandEnum.IsMicrosoftUpdateSupported;
                case GET_IS_MICROSOFT_UPDATE_ENABLED:
                    return WUAProcessCommandEnum.GetIsMicrosoftUpdateEnabled;
                case SET_IS_MICROSOFT_UPDATE_ENABLED:
                    return WUAProcessCommandEnum.SetIsMicrosoftUpdateEnabled;
                case ERROR_OCCURRED:
                    return WUAProcessCommandEnum.ErrorOccurred;
                default:
                    // Any code without a case throws; for example, "7x" produces the message "'7'
                    // is an invalid command".
                    throw new ArgumentException("'" + line[0] + "' is an invalid command");
            }
        }
    }
}
