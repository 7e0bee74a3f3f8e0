using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// Defines the interface for a real settings type
	/// </summary>
	[ComVisible(false)]
	public interface ISettings : ISerializable, IFastSerializableObject
	{
		/// <summary>
		/// Gets the class version of the settings instance. Another instance must define
		/// the integer version of the differing member, so that code accessing this member can use
		/// this property to determine, if it is available on the instance.
		/// </summary>
		uint Version { get; }
	}
}
