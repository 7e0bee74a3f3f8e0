/*
 * Antivirus core created for one COM server object, handing definition-date reads and writes back
 * to that object and doing nothing when asked to build update settings and run an update.
 */
using System;

namespace PellaLor.Common.Core.Antivirus.COM
{
    internal sealed class AntivirusCOMCore : AntivirusCoreInternal
    {
        private readonly AntivirusCOMServerObject _parent;

        public AntivirusCOMCore(AntivirusCOMServerObject parent)
            : base(parent)
        {
            // Kept so the date calls below reach the owning object, which raises them to its COM
            // client.
            _parent = parent;
        }

        protected override void CreateUpdateSettingsAndRunUpdate()
        {
           // COM dte not implemented
        }

        public override void SetAntivirusDefinitionDate(DateTime definitionDate)
        {
            _parent.SetAntivirusDefinitionDate(definitionDate);
        }

        public override DateTime GetAntivirusDefinitionDate()
        {
            return _parent.GetAntivirusDefinitionDate();
        }
    }
}
