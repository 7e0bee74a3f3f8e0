using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows
{
	/// <summary>
	/// アプリケーション エントリ インターフェース
	/// </summary>
	[ComVisible(false)]
	public interface IApplicationEntryPoint
	{
		/// <summary>
		/// アプリケーション種類を取得する(リードオンリー)
		/// </summary>
		ApplicationTypeEnum ApplicationType
		{
			// ApplicationTypeEnum is a flags type, so one application may report several types at
			// once.
			get;
		}

		/// <summary>
		/// 言語設定を取得/設定する
		/// </summary>
		int LanguageID
		{
			get;
			set;
		}

		/// <summary>
		/// アプリケーション名を取得する
		/// </summary>
		string ApplicationName
		{
			get;
		}

		/// <summary>
		/// アプリケーションを実行する
		/// </summary>
		/// <param name="args">アプリケーションに渡す引数</param>
		int Execute(string[] args);

		/// <summary>
		/// アプリケーションが起動中かどうかを取得する
		/// </summary>
		bool Started
		{
			// Started is settable from outside, so implementations keep it in step with Execute
			// rather than deriving it.
			get;
			set;
		}

		/// <summary>
		/// スプラッシュ画面を表示するかどうかを取得する
		/// </summary>
		bool ShowSplashScreen
		{
			get;
			set;
		}
	}
}
