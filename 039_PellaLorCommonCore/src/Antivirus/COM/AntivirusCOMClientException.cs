/*
 * Exception type kept out of COM type export, adding nothing beyond what Exception itself carries.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Core.Antivirus.COM
{
    [ComVisible(false)]
    internal sealed class AntivirusCOMClientException : Exception
    {
        #region Constructors
        
        internal AntivirusCOMClientException()
        {
        }
        
        #endregion
    }
}
