using System.Runtime.InteropServices;


namespace PellaLor.Common.Platform.Webserver
{
	/// <summary>
	/// 運行可能なもしくはインストールされているWebサーバのタイプ
	/// </summary>
	[ComVisible(false)]
	public enum WebserverTypeEnum : byte
	{
		/// <summary>
		/// Values are not in release order: IIS8 and IIS10 follow PellaLor, so compare by name,
		/// never by numeric order.
		/// </summary>
		Unknown = 0,
		IIS5 = 1,
		IIS6 = 2,
		IIS7 = 3,
		PellaLor = 4,
		IIS8 = 5,
		IIS10 = 6
	}
}
