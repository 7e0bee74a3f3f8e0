/*
 * HTTP server bound to one address and port using the first application configuration. When
 * listening starts, it adds a static-file handler and an ASP.NET handler for each further
 * configuration. It checks every accepted socket against the webserver security settings. Those
 * settings and the machine's IP addresses are read once at construction and reused for each
 * connection. A denied socket is closed and gets no client handler.
 */
namespace PellaLor.Common.Webserver.Net.Http.AspNet
{
  using PellaLor.Common.Datatypes;
  using PellaLor.Common.Diagnostics;
  using PellaLor.Common.Net;
  using PellaLor.Common.Net.Http;
  using PellaLor.Common.Net.Http.AspNet;
  using PellaLor.Common.Net.Sockets;
  using PellaLor.Common.Platform.Webserver;
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Net.Sockets;

  internal sealed class AspNetWebserver : AspNetHttpServer
  {
    private readonly AspNetHttpApplicationConfiguration[] _httpApplicationConfigurations;

    private WebserverConfigurationFileSectionFacade _w3cConfig;

    private readonly List<IPAddress> _localIPAddresses = new List<IPAddress>();

    public AspNetWebserver(AspNetHttpApplicationConfiguration[] httpApplicationConfigurations, IPAddress address, int port)
      : base(httpApplicationConfigurations[0], address, port)
    {
      // Index 0 already went to the base constructor; the full array is kept for BeginListening.
      _httpApplicationConfigurations = httpApplicationConfigurations;

      this.Initialize();
    }

    private void Initialize()
    {
      _w3cConfig = new WebserverConfigurationFileSectionFacade();

      _w3cConfig.LoadConfigurationSection();

      IPConfig ipConfig = new IPConfig();

      // Addresses are copied once here, so later changes to the machine's addresses are not
      // reflected in the local-only check.
      for (int i = 0, endIndex = ipConfig.IPAddresses.Length; i != endIndex; i++)
      {
        _localIPAddresses.Add(ipConfig.IPAddresses[i]);
      }
    }

    public override bool BeginListening()
    {
      // Starts at 1 because the base server already serves the first configuration, so a single
      // configuration adds no handlers. For each configuration, the static handler is added before
      // the ASP.NET one.
      for (int index = 1, endIndex = _httpApplicationConfigurations.Length; index < endIndex; index++)
      {
        this.AddRequestHandler(new StaticHttpRequestHandler(_httpApplicationConfigurations[index]));
        this.AddRequestHandler(new AspNetRequestHandler(_httpApplicationConfigurations[index]));
      }

      return base.BeginListening();
    }

    #region OnAccept

    protected override IServerClientHandler CreateClientHandler(Socket sockToClient)
    {
      if (this.CheckAccessAllowed(sockToClient))
      {
        return base.CreateClientHandler(sockToClient);
      }

      // A denied connection is closed here, and null is returned instead of a handler.
      sockToClient.Close();

      return null;
    }

    /// <summary>
    /// With OnlyLocalAllowed, the client IP must equal one of the addresses from IPConfig. If it
    /// passes, or that mode is off, the first matching entry in the IP list grants or denies
    /// access. No match means allowed. Denials are logged.
    /// </summary>
    private bool CheckAccessAllowed(Socket sockToClient)
    {
      TriState allowed = TriState.Unknown;

      // Only the address is compared; the remote port plays no part.
      IPAddress clientIP = ((IPEndPoint)sockToClient.RemoteEndPoint).Address;

      if (_w3cConfig.SecurityGenericAccessType == SecurityGenericAccessTypeEnum.OnlyLocalAllowed)
      {
        allowed = TriState.False;

        foreach (IPAddress currLocalIPAddress in _localIPAddresses)
        {
          if (currLocalIPAddress.Equals(clientIP))
          {
            allowed = TriState.True;
            break;
          }
        }
      }

      if (allowed != TriState.False)
      {
        // Unknown (mode off) and True both start as allowed here, so a client missing from the
        // list gets in.
        allowed = TriState.True;

        foreach (IPAddress ipAddress in _w3cConfig.SecurityIPAddressList)
        {
          if (clientIP.Equals(ipAddress))
          {
            // A match gives True only when the access type is DefaultGrantedAccess; any other type
            // turns the match into a denial.
            allowed = _w3cConfig.SecurityIPAccessType == SecurityIPAccessTypeEnum.DefaultGrantedAccess ? TriState.True : TriState.False;
            break;
          }
        }
      }

      if (allowed == TriState.False)
      {
        if (ActivityLog.Enabled)
        {
          ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.InfoOnly,
                                      "Connection attempt from " + clientIP + " denied");
        }

        if (ExceptionLog.Enabled)
        {
          ExceptionLog.Publish("Connection attempt from " + clientIP + " denied", ExceptionLevelEnum.Warning);
        }
      }

      return allowed == TriState.True;
    }

    #endregion OnAccept
  }
}
