/*
 * Exposes a single call, RunBootstrapper, that takes no input and returns nothing.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    [ComVisible(false)]
    public interface IBootstrapper
    {
        void RunBootstrapper();
    }
}
