using System;
using System.Threading;
using PellaLor.Common.Threading;

namespace PellaLor.Tests.ExchangeServices
{
	/// <summary>
	/// The Exchange edition's engine behind the licence login, run by the launcher in an installation
	/// (`SFService.exe StartApplication ExchangeEngineBehindLogin` with this assembly, through <see cref="MailGateway.GatewayBehindLogin"/>):
	/// it starts the engine as the edition's service does, and each time the licence server has refused the login, fires what
	/// a successful login fires (the plug-in services start again); it stops the engine when its standard input closes.
	/// </summary>
	public sealed class ExchangeEngineBehindLoginApplication : PellaLor.Common.Windows.IApplicationEntryPoint
	{
		public const string Name = "ExchangeEngineBehindLogin";

		public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
		{
			get { return PellaLor.Common.Windows.ApplicationTypeEnum.ConsoleApplication; }
		}

		public int LanguageID { get; set; }

		public string ApplicationName
		{
			get { return Name; }
		}

		public bool Started { get; set; }

		public bool ShowSplashScreen { get; set; }

		public int Execute(string[] args)
		{
			using (ManualResetEvent loginRefused = new ManualResetEvent(false))
			using (PellaLor.Exchange.ExchangeEngine engine = new PellaLor.Exchange.ExchangeEngine())
			{
				SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", delegate
				{
					SolutionEventPool.Current.FireEvent("LICENSELOGINSUCCESSFULL");
					loginRefused.Set();
				});
				engine.Start();
				loginRefused.WaitOne(120000);
				Console.WriteLine(MailGateway.GatewayBehindLoginApplication.LoggedIn);
				Console.In.ReadToEnd();
				engine.Stop();
			}
			return 0;
		}
	}
}
