/*
 * Each parameter method returns the command type, so additions can be chained.
 */
using System;
using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management
{
    internal interface ICommand<TCOMMAND>
    {
        TCOMMAND AddParameter(String parameterName);

        TCOMMAND AddParameter(String parameterName, Object value);
    }
}
