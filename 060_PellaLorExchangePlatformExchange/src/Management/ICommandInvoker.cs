/*
 * Pairs creating a command by name with running it and returning wrapped results.
 */
using System;
using PellaLor.Common.Reflection;
using System.Collections.ObjectModel;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    internal interface ICommandInvoker<TCOMMAND> where TCOMMAND : ICommand<TCOMMAND>
    {
        Collection<PSObjectWrapper> InvokeCommand(TCOMMAND command);

        TCOMMAND CreateCommand(String command);
    }
}
