using System;

namespace PellaLor.Common.Resources
{
    /// <summary>
    /// The licence notice of outside code that the product uses. SourceCodeLicenseIndex finds the
    /// implementations in the assembly, Data and Plugins folders and collects their texts.
    /// </summary>
    public interface IExternalLicense
    {
        /// <summary>
        /// The licence text; |BR| marks a line break.
        /// </summary>
        String LicenseText { get; }
    }
}
