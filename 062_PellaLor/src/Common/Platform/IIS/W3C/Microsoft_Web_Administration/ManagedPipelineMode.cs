/*
 * Here Integrated is 0 and Classic 1, so convert to IISManagedPipelineModeEnum by name, not by
 * cast.
 */
namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
    using System.Runtime.InteropServices;
    [ComVisible(false)]
    enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }
}
