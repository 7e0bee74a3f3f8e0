/*
 * A disposable sink that receives text one string line per LogData call.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
    [ComVisible(false)]
    public interface ILogger : IDisposable
    {
        void LogData(string line);
    }
}
