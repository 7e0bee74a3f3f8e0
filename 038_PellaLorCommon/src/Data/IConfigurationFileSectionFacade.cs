namespace PellaLor.Common.Data
{
	/// <summary>
	/// Settings kept in a section of a configuration file: read in one go, changed in memory and
	/// written back in one go
	/// </summary>
	public interface IConfigurationFileSectionFacade
	{
		/// <summary>
		/// Reads the settings from the file
		/// </summary>
		void LoadConfigurationSection();

		/// <summary>
		/// Writes the settings to the file
		/// </summary>
		void SaveConfigurationSection();
	}
}
