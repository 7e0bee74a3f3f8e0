// Stands in for the Windows Update Agent's service manager (WUApiLib's UpdateServiceManager
// coclass): the update services registered with the agent are the IDs in Services.txt of the
// agent's folder (see UpdateSessionClass.cs), one a line; registering a service (AddService2, which
// the helper calls to turn Microsoft Update on) adds its ID there, once. The agent registers at once,
// with or without its flags' online and pending registration; nothing unregisters.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.COM.WUA
{
	public class UpdateServiceManagerClass : IUpdateServiceManager2
	{
		public string ClientApplicationID { get; set; }

		public UpdateServiceCollection Services
		{
			get
			{
				List<object> services = new List<object>();
				foreach (string serviceID in ReadServiceIDs())
				{
					services.Add(new UpdateService(serviceID));
				}
				return new UpdateSessionClass.Collection(services);
			}
		}

		public void AddService2(string serviceID, int flags, string authorizationCabPath)
		{
			foreach (string registered in ReadServiceIDs())
			{
				if (String.Equals(registered, serviceID, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
			}
			File.AppendAllText(Path.Combine(UpdateSessionClass.DataPath, "Services.txt"), serviceID + Environment.NewLine);
		}

		private static IEnumerable<string> ReadServiceIDs()
		{
			string file = Path.Combine(UpdateSessionClass.DataPath, "Services.txt");
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					if (line.Trim().Length != 0)
					{
						yield return line.Trim();
					}
				}
			}
		}

		private sealed class UpdateService : IUpdateService
		{
			private readonly string _serviceID;

			public UpdateService(string serviceID)
			{
				_serviceID = serviceID;
			}

			public string ServiceID
			{
				get { return _serviceID; }
			}
		}
	}
}
