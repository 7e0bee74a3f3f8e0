using System.Runtime.InteropServices;


namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	/// <summary>
	/// OWAツールバーのコマンドクロージャを処理するオブジェクトが実装すべきインターフェース
	/// </summary>
	[ComVisible(false)]
	public interface IOWAToolbarAdminInteraction
	{
		/// <summary>
		/// ペイロードメッセージが処理済みであるか(テンプレートに基づいた装飾済みであるか=個別広告操作済みであるか)を判定する
		/// </summary>
		IOWAIsFilteredCommandResponse OWAToolbarIsFiltered(IOWAIsFilteredCommand cmd);

		/// <summary>
		/// OWAのツールバーが利用する、ユーザーグループ設定を取得する
		/// </summary>
		IOWAGetUsergroupSettingsCommandResponse OWAToolbarGetUsergroupSettings(IOWAGetUsergroupSettingsCommand cmd);

		/// <summary>
		/// OWAのツールバー経由で送られた(かつ署名認証付きの)、迷惑メール申告指示を行う
		/// </summary>
		IOWABlockMessageCommandResponse OWAToolbarBlockMessages(IOWABlockMessageCommand cmd);

		/// <summary>
		/// OWAのツールバー経由で送られた(かつ署名認証付きの)、正当であるという申告指示を行う
		/// </summary>
		IOWAUnblockMessageCommandResponse OWAToolbarUnblockMessages(IOWAUnblockMessageCommand cmd);
		
		/// <summary>
		/// コミュニケーションテストを行う
		/// </summary>
		/// <returns>通信に成功したなら真</returns>
		bool OWAToolbarTestCommunication();

		/// <summary>
		/// SEMのバージョンを取得する
		/// </summary>
		/// <returns>SEMのバージョン</returns>
		string OWAGetSEMVersion();
	}
}
