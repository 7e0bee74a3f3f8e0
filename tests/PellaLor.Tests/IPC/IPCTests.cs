using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Platform.IPC.Server;
using PellaLor.Common.Reflection;
using PellaLor.Common.Web.Administration.Client;
using Xunit;

namespace PellaLor.Tests.IPC
{
	/// <summary>The remote interface of the test's server object.</summary>
	public interface IEchoInteraction : IIPCClientInteractionObject
	{
		string Echo(string text);
		string SlowEcho(string text);
	}

	/// <summary>A service's server object, published by the product's engine on a free port.</summary>
	public sealed class EchoServer : IPCServerInteractionEngine, IEchoInteraction
	{
		private readonly int _port;

		public EchoServer(int port)
			: base(WhitelabelConfiguration.EngineRemotingApplicationName)
		{
			_port = port;
		}

		protected override int IpcTcpPortNumber
		{
			get { return _port; }
		}

		public string Echo(string text)
		{
			return "echo: " + text;
		}

		public string SlowEcho(string text)
		{
			Thread.Sleep(1000);
			return Echo(text);
		}
	}

	/// <summary>The client's wrapper of the proxy, as the administration clients have.</summary>
	public sealed class EchoClient : IPCClientInteractionObjectWrapper<IEchoInteraction>, IEchoInteraction
	{
		public string Echo(string text)
		{
			return IPCClientInteractionRemoteObject.Echo(text);
		}

		/// <summary>Waits a fifth of the server's time for the answer.</summary>
		public string SlowEcho(string text)
		{
			return (string)RemoteInvoke((Func<string, string>)IPCClientInteractionRemoteObject.SlowEcho, new object[] { text }, 200);
		}
	}

	[Collection("Process state")]
	public class IPCTests
	{
		private static IEchoInteraction Connect(int port, CompressionTypeEnum compressionType)
		{
			return IPCClientInteractionFactory<IEchoInteraction, IPCAdministrationClientInteractionConfiguration, EchoClient>.GetCurrent(
				() => compressionType, () => Configuration.IpcTcpServerAddress, () => port);
		}

		private static void Release()
		{
			IPCClientInteractionFactory<IEchoInteraction, IPCAdministrationClientInteractionConfiguration, EchoClient>.ReleaseObject();
		}

		[Fact]
		public void AClientCallsAServerObjectAndGetsTheAnswer()
		{
			int port = TestEnvironment.FreePort();
			using (EchoServer server = new EchoServer(port))
			{
				server.Start();
				try
				{
					// the configured compression (LZ4 unless the settings say otherwise)
					IEchoInteraction client = Connect(port, Configuration.IpcTcpCompressionType);
					Assert.Equal("echo: hello", client.Echo("hello"));
				}
				finally
				{
					Release();
				}
			}
		}

		[Theory]
		[InlineData(CompressionTypeEnum.None)]
		[InlineData(CompressionTypeEnum.Zip)]
		[InlineData(CompressionTypeEnum.LZ4)]
		public void OneServerChannelAnswersPlainAndCompressedClientsWholly(CompressionTypeEnum compressionType)
		{
			// more than one LZ4 block (1 MB), partly repeating and partly random
			Random random = new Random(7);
			char[] text = new char[1500000];
			for (int i = 0; i < text.Length; i++)
			{
				text[i] = i % 3 == 0 ? (char)('a' + random.Next(26)) : 'x';
			}
			string message = new string(text);

			int port = TestEnvironment.FreePort();
			using (EchoServer server = new EchoServer(port))
			{
				server.Start();
				try
				{
					Assert.Equal("echo: " + message, Connect(port, compressionType).Echo(message));
				}
				finally
				{
					Release();
				}
			}
		}

		[Fact]
		public void ACallThatOutlastsItsWaitFailsAndItsLateAnswerLeavesTheClientWorking()
		{
			int port = TestEnvironment.FreePort();
			using (EchoServer server = new EchoServer(port))
			{
				server.Start();
				try
				{
					IEchoInteraction client = Connect(port, CompressionTypeEnum.LZ4);
					Assert.Throws<PellaLorUnresponsiveException>(() => client.SlowEcho("1"));
					// the answer comes after the caller has stopped waiting
					Thread.Sleep(1500);
					Assert.Equal("echo: 2", client.Echo("2"));
				}
				finally
				{
					Release();
				}
			}
		}

		[Fact]
		public void ACallFailsWhileNoServerListensAndIsAnsweredAgainAfterStart()
		{
			int port = TestEnvironment.FreePort();
			using (EchoServer server = new EchoServer(port))
			{
				server.Start();
				try
				{
					IEchoInteraction client = Connect(port, CompressionTypeEnum.LZ4);
					Assert.Equal("echo: 1", client.Echo("1"));

					server.Stop();
					Assert.ThrowsAny<RemotingException>(() => client.Echo("2"));

					server.Start();
					Assert.Equal("echo: 3", client.Echo("3"));
				}
				finally
				{
					Release();
				}
			}
		}
	}
}
