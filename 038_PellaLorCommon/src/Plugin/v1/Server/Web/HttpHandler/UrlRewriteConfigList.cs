using System;
using System.Collections.Generic;

namespace PellaLor.Common.Plugin.v1.Server.Web.HttpHandler
{
    /// <summary>
    /// The URL rewrite configurations that the service found in its plug-in assemblies, by type and file name
    /// only, so that the list crosses the administration's remoting boundary without loading the types; the
    /// web site's rewrite module creates each one from its file.
    /// </summary>
    [Serializable]
    public class UrlRewriteConfigList : List<UrlRewriteConfigList.UrlRewriteConfigInfo>
    {
        /// <summary>
        /// One URL rewrite configuration type and the assembly file that holds it.
        /// </summary>
        [Serializable]
        public sealed class UrlRewriteConfigInfo
        {
            private readonly string _typeName;
            private readonly string _fileName;

            public UrlRewriteConfigInfo(string typeName, string fileName)
            {
                _typeName = typeName;
                _fileName = fileName;
            }

            /// <summary>
            /// The full name of the type.
            /// </summary>
            public string TypeName
            {
                get { return _typeName; }
            }

            /// <summary>
            /// The path of the assembly file.
            /// </summary>
            public string FileName
            {
                get { return _fileName; }
            }
        }
    }
}
