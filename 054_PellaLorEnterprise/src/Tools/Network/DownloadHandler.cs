using System;
using math = System.Math;


namespace PellaLor.Enterprise.Tools.Network
{
	/// <summary>
	/// DownloadHandler declarations.
	/// </summary>
	public delegate void DownloadProgressHandler(object sender, DownloadEventArgs e);
}
