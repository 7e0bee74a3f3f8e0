using System;
using System.DirectoryServices;
using Microsoft.Win32;

using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// enumeration of the different flavours of exchange that are encountered in the directory
	/// </summary>
	public enum ExchangeServerType : byte
	{
		/// <summary>
		/// No values are set, so BackEnd is 0 and FrontEnd is 1.
		/// </summary>
		BackEnd,
		FrontEnd,
		/// <summary>The name the Exchange connector gives a back-end (mailbox) server.</summary>
		Server = BackEnd
	};

	/// <summary>
	/// Description of the IExchangeDirectory interface.
	/// this interface deals with the management of exchange users
	/// and tries to detect their network directories within the exchangeServer's enterprise
	/// </summary>
	public interface IExchangeDirectory : IModule, IDisposable, IConfigurable
	{ 
		/// <summary>
		/// Each entry gives the path, server and front-end or back-end type of one Exchange server.
		/// </summary>
		IExchangeServerInfo[] ExchangeServers{get;}
	}

	/// <summary>
	/// Summary description for IExchangeServerInfo.
	/// </summary>
	public interface IExchangeServerInfo
	{
		string Path {get;}
		string Server {get;}
		ExchangeServerType ServerType {get;}
	}

}
