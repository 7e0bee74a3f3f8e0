namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// A type that is both written and read as JSON in place of another, declared type.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IJSONSerializableObjectWithSurrogate : IJSONWritableObjectWithSurrogate, IJSONReadableObjectWithSurrogate
	{
	}
}
