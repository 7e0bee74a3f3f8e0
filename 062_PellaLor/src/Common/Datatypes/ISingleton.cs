/*
 * A disposable singleton that also reports which strategy decides when it is disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    [ComVisible(false)]
    public interface ISingleton : IDisposable
    {
        SingletonDisposeStrategyEnum DisposeStrategy { get; }
    }
}
