using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.JavaScript
{
    /// <summary>
    /// License notice for the wz_jsgraphics JavaScript library.
    /// </summary>
    public struct WzJSGraphicsExternalLicense : IExternalLicense
    {
        #region IExternalLicense Members
        public string LicenseText
        {
            get
            {
                // "|BR|" acts as a line-break marker inside the licence text.
                return @"This product uses wz_jsgraphics|BR|wz_jsgraphics is Copyright (c) 2002-2004 Alex Sample and is licensed under LGPL ; the source code is available here: http://download.vendor.example/download/enterprise/opensource/PellaLor.Common.OpenSource.zip";
            }
        }
        #endregion
    }
}
