/*
 * Chooses the antivirus core to build for a COM server object from the configured engine mode.
 * Only the COM engine setting yields an AntivirusCOMCore tied to that object. Every other setting,
 * including values that match no listed member, yields a NullAntivirusCore.
 */
namespace PellaLor.Common.Core.Antivirus.COM
{
    internal sealed class AntivirusCOMCoreFactory : AntivirusCoreFactory<AntivirusCOMServerObject>
    {
        public override IAntivirusRefCounted Create(AntivirusCOMServerObject context)
        {
            if (UseAntivirusCOMClient == true)
            {
                return new AntivirusCOMCore(context);
            }
            
            return new NullAntivirusCore();
        }

        private static bool UseAntivirusCOMClient
        {
            get
            {
                // RPC, in-process and any unrecognised value all give false, so Create falls
                // through to NullAntivirusCore.
                switch (Configuration.AntivirusEngineEnabled)
                {
                    case Configuration.AntivirusEngineEnabledEnum.ComAntivirusEngineEnabled:
                        return true;
                    case Configuration.AntivirusEngineEnabledEnum.RpcAntivirusEngineEnabled:
                        return false;
                    case Configuration.AntivirusEngineEnabledEnum.InprocessAntivirusEngineEnabled:
                        return false;
                    default:
                        return false;
                }
            }
        }
    }
}
