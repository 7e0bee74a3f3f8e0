namespace PellaLor.Enterprise.Administration
{
    using PellaLor.Common.Platform.IPC.Server;

    /// <summary>
    /// The administration server object of an edition as the engine registers, starts and stops it: the IPC server of
    /// the administration calls (IEnterpriseAdminInteraction).
    /// </summary>
    public interface IEnterpriseAdministration : IEnterpriseAdminInteraction, IIPCServerInteractionEngine
    {
    }
}
