using System;
using System.Reflection;

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// Tells whether a plug-in is certified by the product's maker, as the SMTP edition's administration lists its plug-in
    /// services and mail sinks: a plug-in is certified when its assembly is signed with the key the product's own
    /// framework assembly is signed with. An unsigned build certifies none.
    /// </summary>
    public sealed class PluginCertificationManager
    {
        private static readonly PluginCertificationManager _current = new PluginCertificationManager();

        private readonly byte[] _productPublicKeyToken;

        private PluginCertificationManager()
        {
            _productPublicKeyToken = typeof(PluginCertificationManager).Assembly.GetName().GetPublicKeyToken();
        }

        public static PluginCertificationManager Current
        {
            get { return _current; }
        }

        public bool IsCertified(IPluginModule plugin)
        {
            if (plugin == null || _productPublicKeyToken == null || _productPublicKeyToken.Length == 0)
            {
                return false;
            }
            byte[] token = plugin.GetType().Assembly.GetName().GetPublicKeyToken();
            if (token == null || token.Length != _productPublicKeyToken.Length)
            {
                return false;
            }
            for (int i = 0; i != token.Length; i++)
            {
                if (token[i] != _productPublicKeyToken[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
