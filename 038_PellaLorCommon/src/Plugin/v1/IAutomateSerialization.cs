namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// Marks a settings class (PellaLor.Common.Data.Settings) whose instance fields are serialized
	/// automatically: Settings writes them as a dictionary of field name and value, and on reading
	/// sets the fields whose names are found in it. A settings class without this interface
	/// overrides SerializeObjectDataCallback, DeserializeObjectDataCallback and Version itself.
	/// </summary>
	public interface IAutomateSerialization
	{
	}
}
