namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>
	/// The groups a diagnostics run collects, by the number of their check box and of their switch (/1 ... /10; 5 is
	/// none), which Form1.SetCheckBox takes.
	/// </summary>
	internal sealed class Components
	{
		public const int Configuration = 1;
		public const int Mail = 2;
		public const int RegistryContent = 3;
		public const int ServerEventLog = 4;
		public const int Processes = 6;
		public const int UserFolders = 7;
		public const int Registry = 8;
		public const int UploadFolderContent = 9;
		public const int WindowsFolders = 10;

		private Components()
		{
		}
	}
}
