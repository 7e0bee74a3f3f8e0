/*
 * Implements ITransportRegistrationProvider by loading a separate provider assembly from the
 * configured assembly path at run time. Every call is then forwarded, by reflection, to a
 * TransportRegistrationProvider object created from that assembly. Initialize must succeed before
 * any other member is used, because each forwarding member dereferences the stored instance
 * without a null check. Arguments are passed by position in object arrays, so their order must
 * match the target member's signature. Results come back as object and are converted with
 * Convert.ToBoolean or Convert.ToInt32.
 */
using System;
using System.Reflection;
using System.IO;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Reflection;
using PellaLor.Common.Diagnostics;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Common.Web;

namespace PellaLor.Exchange.Platform.Exchange.Transport
{
  internal sealed class TransportRegistrationProviderStub : ITransportRegistrationProvider
  {
    /// <summary>
    /// Held as object and reached only through reflection. It is null until Initialize succeeds and
    /// is reset to null whenever loading throws.
    /// </summary>
    private object _transportRegistrationProvider;

    public TransportRegistrationProviderStub() {}

    public bool Initialize()
    {
      try
      {
        // Any exception raised while loading the assembly or creating the instance is caught
        // below, so Initialize reports failure through its return value instead of throwing.
        Assembly providerAssembly =
          AssemblyLoader.GetAssembly(
            Path.Combine(Configuration.AssemblyPath,
            ExchangeConfiguration.TransportRegistrationProviderAssembly), true);
        if (providerAssembly != null)
        {
          Type providerType =
            AssemblyInspector.GetType(
              "PellaLor.Exchange.Platform.Exchange.Transport.TransportRegistrationProvider",
              providerAssembly);
          // The created object is kept only if it implements ITransportRegistrationProvider;
          // otherwise the as cast stores null and Initialize returns false.
          if (providerType != null)
            _transportRegistrationProvider = AssemblyInspector.CreateInstance(providerType, null) as ITransportRegistrationProvider;
        }
      }
      catch (Exception error)
      {
        // Logged as Fatal only when exception logging is enabled. Clearing the field afterwards
        // means a load that failed partway never counts as success.
        if (ExceptionLog.Enabled)
          ExceptionLog.Publish(error, ExceptionLevelEnum.Fatal);
        _transportRegistrationProvider = null;
      }

      // True only when a provider instance is held; this is the sole signal callers get about
      // whether loading worked.
      return (_transportRegistrationProvider != null);
    }

    /// <summary>
    /// The method is looked up by name on every call, and the enum argument is boxed into the
    /// array. Convert.ToBoolean turns a null result into false.
    /// </summary>
    public bool TestPowershellConnection(ExchangeServerVersionEnum exchangeServerVersion)
    {
      return
        Convert.ToBoolean(
        _transportRegistrationProvider.GetType().GetMethodInfo("TestPowershellConnection").Invoke(
        _transportRegistrationProvider,
        new object[] {exchangeServerVersion}));
    }

    /// <summary>
    /// The SecureString is forwarded as is. Nothing is returned, so failures show up only as
    /// exceptions from the reflected call.
    /// </summary>
    public void SetPowershellCredentials(Uri powerShellUri, string username, System.Security.SecureString password, int powerShellAuthenticationType)
    {
      _transportRegistrationProvider.GetType().GetMethodInfo("SetPowershellCredentials").Invoke(
        _transportRegistrationProvider,
        new object[] { powerShellUri, username, password, powerShellAuthenticationType});
    }

    public bool AddImpersonationRights(ExchangeServerVersionEnum exchangeServerVersion, string username)
    {
      return
        Convert.ToBoolean(
        _transportRegistrationProvider.GetType().GetMethodInfo("AddImpersonationRights").Invoke(
        _transportRegistrationProvider,
        new object[] { exchangeServerVersion, username }));
    }

    public bool AddPublicFolderOwnerRights(string publicFolderPath, string server, string username, ExchangeServerVersionEnum exchangeServerVersion)
    {
      return
        Convert.ToBoolean(
        _transportRegistrationProvider.GetType().GetMethodInfo("AddPublicFolderOwnerRights").Invoke(
        _transportRegistrationProvider,
        new object[] { publicFolderPath, server, username, exchangeServerVersion }));
    }

    public bool AddMailboxPermission(string mailbox, string username, ExchangeServerVersionEnum exchangeServerVersion)
    {
      return
        Convert.ToBoolean(
        _transportRegistrationProvider.GetType().GetMethodInfo("AddMailboxPermission").Invoke(
        _transportRegistrationProvider,
        new object[] { mailbox, username, exchangeServerVersion }));
    }

    public bool CheckMailboxPermission(string mailbox, string username, ExchangeServerVersionEnum exchangeServerVersion)
    {
      return
        Convert.ToBoolean(
        _transportRegistrationProvider.GetType().GetMethodInfo("CheckMailboxPermission").Invoke(
        _transportRegistrationProvider,
        new object[] { mailbox, username, exchangeServerVersion }));
    }

    public TransportRegistrationIntegrationStatusEnum CheckIntegrationStatus(string registrationName, ExchangeServerVersionEnum exchangeServerVersion)
    {
      // The target's result is converted to Int32 and then cast to the enum, so its numeric values
      // must line up with TransportRegistrationIntegrationStatusEnum. A null result becomes 0.
      return (TransportRegistrationIntegrationStatusEnum)
        Convert.ToInt32(
        _transportRegistrationProvider.GetType().GetMethodInfo("CheckIntegrationStatus").Invoke(
        _transportRegistrationProvider,
        new object[] { registrationName, exchangeServerVersion }));
    }

    public bool RegisterRoutingAgent(string registrationName, Type serviceHandlerType, ExchangeServerVersionEnum exchangeServerVersion)
    {
      // Unlike the members above, these two members resolve the target through GetMethodInvoker
      // rather than GetMethodInfo. The Type argument is passed through unchanged.
      return
        Convert.ToBoolean(
          _transportRegistrationProvider.GetType().GetMethodInvoker("RegisterRoutingAgent").Invoke(
          _transportRegistrationProvider, new object[] { registrationName, serviceHandlerType, exchangeServerVersion }));
    }

    public bool UnRegisterRoutingAgent(string registrationName, Type serviceHandlerType, ExchangeServerVersionEnum exchangeServerVersion)
    {
      return
        Convert.ToBoolean(_transportRegistrationProvider.GetType().GetMethodInvoker("UnRegisterRoutingAgent").Invoke(
        _transportRegistrationProvider,
        new object[] { registrationName, serviceHandlerType, exchangeServerVersion }));
    }

    public Exception Exception
    {
      // Any value that is not an Exception becomes null through the as cast.
      get { return _transportRegistrationProvider.GetType().GetPropertyInfo("Exception").GetValue(_transportRegistrationProvider, null) as Exception; }
    }

    public int PowerShellAuthenticationType
    {
      // Returned as an int, the same form that SetPowershellCredentials takes for its
      // authentication type.
      get { return Convert.ToInt32(_transportRegistrationProvider.GetType().GetPropertyInfo("PowerShellAuthenticationType").GetValue(_transportRegistrationProvider, null)); }
    }
  } // TransportRegistrationProviderStub
} // PellaLor.Exchange.Platform.Exchange.Transport
