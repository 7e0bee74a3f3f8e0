using System;

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// A plug-in that is updated by the product update, together with the other modules of its
    /// update module.
    /// </summary>
    public interface IPluginSupportsUpdate
    {
        /// <summary>
        /// Gets the GUID of the shared update module the extension module belongs to. This must be equal to the GUID
        /// of any other module the extension module requires to be updated simultaneously (as a module package).
        /// </summary>
        Guid UpdateModuleGUID { get; }
    }
}
