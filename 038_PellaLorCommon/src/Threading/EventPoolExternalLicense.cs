using System;

namespace PellaLor.Common.Threading
{
    #region External Licenses

    /// <summary>
    /// External License notify to use code from EventPool.cs
    /// </summary>
    public struct EventPoolExternalLicense : PellaLor.Common.Resources.IExternalLicense
    {
        public String LicenseText { get { return "This product uses a modified version of EventPool|BR|EventPool is licensed under the Knowledge Automation license, Copyright (c) 2004 Alex Sample"; } }
    }

    #endregion
}
