using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows
{
	/// <summary>
	/// The name under which an application entry point is started (`SFService.exe StartApplication &lt;name&gt; &lt;assembly&gt;`).
	/// </summary>
	[ComVisible(false)]
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ApplicationNameAttribute : Attribute
	{
		private readonly string _name;

		public ApplicationNameAttribute(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
