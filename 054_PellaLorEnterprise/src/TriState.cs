using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// A boolean value that may also be unknown.
	/// </summary>
	[Serializable()]
	public enum TriState : sbyte {Unknown = -1, False, True}
}
