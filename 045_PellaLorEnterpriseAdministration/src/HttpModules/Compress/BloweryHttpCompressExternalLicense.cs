/*
 * Supplies attribution text for a third-party HTTP compression library through IExternalLicense; a
 * |BR| marker separates its two sentences.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Enterprise.Administration.HttpModules.Compress
{
    public struct BloweryHttpCompressExternalLicense : IExternalLicense
    {
        public string LicenseText
        {
            get { return "This product uses the Blowery HttpCompress library|BR|Blowery HttpCompress is open source, Copyright (c) 2002-Present Alex Morgan (author@mail.example)"; }
        }
    }
}
