/*
 * Marks a response to an OWA toolbar command that serializes through both IFastSerializableObject
 * and ISerializable and reports its command version.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;


namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	/// <summary>
	/// コマンドクロージャに対するレスポンスであることを表すインターフェース
	/// </summary>
	[ComVisible(false)]
	public interface IOWACommandResponse : IFastSerializableObject, ISerializable
	{
		/// <summary>
		/// このコマンドクロージャのバージョン(= IOWAToolbarAdminInteraction のバージョン)を取得する
		/// </summary>
		uint CommandVersion
		{
			get;
		}
	}
}
