/*
 * TElBaseCertStorage is a component base hidden from the designer toolbox, and AddToChain lets
 * derived storages put a certificate into a chain by passing it to the chain's DoAdd.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBConstants;
using SBASN1;
using SBHashFunction;
using SBRandom;
using SBX509;
using SBPKCS12;
using SBPKCS7;
using SBDSAUtils;
using SBDSA;
using SBRSA;
using SBECC;

namespace SBX509
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.ComponentModel.ToolboxItem(false)]
    public class TElBaseCertStorage : TSBControlBase
    {
        protected internal void AddToChain(TElX509CertificateChain Chain, TElX509Certificate Certificate)
        {
            Chain.DoAdd(Certificate);
        }
    }
}
