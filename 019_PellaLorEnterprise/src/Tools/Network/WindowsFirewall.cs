using System;

namespace PellaLor.Enterprise.Tools.Network
{
	/// <summary>
	/// Opens and closes a TCP port in the Windows firewall (Windows XP and 2003: HNetCfg.FwMgr's globally open ports of
	/// the current profile).
	/// </summary>
	internal static class WindowsFirewall
	{
		private const int NET_FW_IP_PROTOCOL_TCP = 6;

		public static void AddTCPPort(int port, string name)
		{
			object openPort = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWOpenPort", true));
			Type type = openPort.GetType();
			type.InvokeMember("Name", System.Reflection.BindingFlags.SetProperty, null, openPort, new object[] { name });
			type.InvokeMember("Port", System.Reflection.BindingFlags.SetProperty, null, openPort, new object[] { port });
			type.InvokeMember("Protocol", System.Reflection.BindingFlags.SetProperty, null, openPort, new object[] { NET_FW_IP_PROTOCOL_TCP });
			object ports = GloballyOpenPorts();
			ports.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, ports, new object[] { openPort });
		}

		public static void RemoveTCPPort(int port)
		{
			object ports = GloballyOpenPorts();
			ports.GetType().InvokeMember("Remove", System.Reflection.BindingFlags.InvokeMethod, null, ports, new object[] { port, NET_FW_IP_PROTOCOL_TCP });
		}

		private static object GloballyOpenPorts()
		{
			object manager = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr", true));
			object policy = manager.GetType().InvokeMember("LocalPolicy", System.Reflection.BindingFlags.GetProperty, null, manager, null);
			object profile = policy.GetType().InvokeMember("CurrentProfile", System.Reflection.BindingFlags.GetProperty, null, policy, null);
			return profile.GetType().InvokeMember("GloballyOpenPorts", System.Reflection.BindingFlags.GetProperty, null, profile, null);
		}
	}
}
