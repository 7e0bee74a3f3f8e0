using System;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Defines a source of guides that can emit its commands to a guide manager.
    /// </summary>
    public interface IGuideProvider
    {
        /// <summary>
        /// Writes the commands of the guide identified by guideGuid into guideManager.
        /// </summary>
        void EmitGuideCommands(IGuideManager guideManager, Guid guideGuid);

        Triplet<Guid, string, string>[] GuideList { get; }
    }
}
