using System;

namespace PellaLor.Common.Net.Http.AspNet
{
	/// <summary>
	/// One web application the ASP.NET HTTP server serves: its virtual directory and its folder
	/// </summary>
	[Serializable]
	public sealed class AspNetHttpApplicationConfiguration
	{
		private readonly string _virtualDirectory;
		private readonly string _physicalDirectory;

		/// <param name="virtualDirectory">Virtual directory, starting with '/'</param>
		/// <param name="physicalDirectory">Folder of the application</param>
		public AspNetHttpApplicationConfiguration(string virtualDirectory, string physicalDirectory)
		{
			_virtualDirectory = virtualDirectory;
			_physicalDirectory = physicalDirectory;
		}

		public string VirtualDirectory
		{
			get { return _virtualDirectory; }
		}

		public string PhysicalDirectory
		{
			get { return _physicalDirectory; }
		}

		/// <summary>
		/// Whether the requested path lies in this application's virtual directory
		/// </summary>
		internal bool ContainsPage(string page)
		{
			return _virtualDirectory == "/"
				|| String.Equals(page, _virtualDirectory, StringComparison.OrdinalIgnoreCase)
				|| page.StartsWith(_virtualDirectory.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The requested path relative to the application folder
		/// </summary>
		internal string GetRelativePath(string page)
		{
			return page.Substring(_virtualDirectory.TrimEnd('/').Length).TrimStart('/');
		}
	}
}
