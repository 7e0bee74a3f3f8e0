using System;

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// Marks a plug-in method that may be called by name through PluginMethodInvocation, and says
    /// how it is to be invoked. A method without this attribute cannot be invoked by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class PluginMethodInvokeTypeAttribute : Attribute
    {
        private readonly PluginInvokeTypeEnum _invokeType;

        public PluginMethodInvokeTypeAttribute(PluginInvokeTypeEnum invokeType)
        {
            _invokeType = invokeType;
        }

        public PluginInvokeTypeEnum InvokeType
        {
            get { return _invokeType; }
        }
    }
}
