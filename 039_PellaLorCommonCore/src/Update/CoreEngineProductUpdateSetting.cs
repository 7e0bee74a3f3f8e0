using System;
using System.Runtime.InteropServices;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Update;

namespace PellaLor.Common.Core.Update
{
    /// <summary>
    /// The update settings of the core engine library: its installed version is the one the engine reports, and its
    /// engine (<see cref="CoreEngineProductUpdateEngine"/>) takes only the library of this process's bitness.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public sealed class CoreEngineProductUpdateSetting : ProductUpdateSetting
    {
        private const string TEXT_SECTION = "CoreEngineProductUpdateSetting";

        /// <summary>The module's name and description, in English.</summary>
        private static readonly string[] TEXT = new string[] {
            /* 0 */ "Core Engine",
            /* 1 */ "The engine that scans the mails."
        };

        /// <summary>The module the update server knows the core engine library by.</summary>
        private static readonly Guid UPDATE_GUID = new Guid("{20860F97-ED7A-4F39-A055-5034B3BC383F}");

        public override ProductUpdateTypeEnum UpdateType
        {
            get { return ProductUpdateTypeEnum.RequireRestart; }
        }

        public override Guid ModuleGUID
        {
            get { return UPDATE_GUID; }
        }

        /// <summary>
        /// The version the engine reports; 0 when it cannot be started.
        /// </summary>
        public override long ProductVersionNumber
        {
            get
            {
                EngineCore engine = EngineCore.Current;
                if (engine == null)
                {
                    return 0;
                }
                try
                {
                    string version, build;
                    return engine.GetVersion(out version, out build) ? Conversion.ConvertVersionNumberToLong(version) : 0;
                }
                finally
                {
                    engine.Dispose();
                }
            }
        }

        public override ProductUpdateEngine CreateProductUpdateEngine()
        {
            return new CoreEngineProductUpdateEngine(LastSeenNumber);
        }

        public override string GetModuleFullName(int languageID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, 0, TEXT[0]);
        }

        public override string GetModuleDescription(int languageID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, 1, TEXT[1]);
        }
    }
}
