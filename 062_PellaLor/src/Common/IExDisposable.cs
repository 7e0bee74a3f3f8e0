using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    /// Contract of the classes with the basic Disposable pattern of <see cref="ExDisposable"/>
    /// </summary>
    [ComVisible(false)]
    public interface IExDisposable : IDisposable
    {
    }
}
