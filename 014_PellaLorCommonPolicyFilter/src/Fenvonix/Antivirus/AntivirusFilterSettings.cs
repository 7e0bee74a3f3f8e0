/*
 * Antivirus variant of the shared scanner settings: the public constructor switches on both virus
 * and spyware detection, and Clone goes through the private copy constructor so the copy keeps
 * this subclass type instead of becoming the base type.
 */
using System;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus
{
    [Serializable]
    public sealed class AntivirusFilterSettings : FenvonixFilterSettings
    {
        #region Constructors: Public

        /// <summary>
        /// Virus | Spyware gives detection value 3, so both scan flags start true.
        /// </summary>
        public AntivirusFilterSettings()
            : base(DetectionTypeEnum.Virus | DetectionTypeEnum.Spyware)
        {
        }

        #endregion

        #region Constructors: Private

        private AntivirusFilterSettings(AntivirusFilterSettings clone)
            : base(clone)
        {
        }

        #endregion

        #region Constructors: Serialization

        public AntivirusFilterSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Methods: Overrided

        public override IMailFilterSettings Clone()
        {
            return
                new AntivirusFilterSettings(this);
        }

        #endregion
    }
}
