namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// A type that is both written and read as JSON.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IJSONSerializableObject : IJSONWritableObject, IJSONReadableObject
	{
	}
}
