using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for TriState.
	/// </summary>
	[Serializable()]
	public enum TriState : sbyte
	{
		/// <summary>
		/// sbyte -1 is the third state, so default(TriState) is False, not Unknown.
		/// </summary>
		Unknown = -1,
		False   =  0,
		True    =  1,
		/// <summary>The name the Active Directory user gives <see cref="Unknown"/>.</summary>
		Undefined = Unknown,
		/// <summary>The name the Exchange connector gives <see cref="True"/>.</summary>
		STATE_TRUE = True,
		/// <summary>The names the Exchange sinks' common logic (BaseEventHandler) gives the states.</summary>
		UNKNOWN = Unknown,
		TRUE = True,
		FALSE = False,
		/// <summary>The name the cluster administration gives <see cref="Unknown"/>: the active node is not known.</summary>
		ERROR = Unknown,
		/// <summary>The name the cluster administration's safe wrapper gives <see cref="Unknown"/>, its answer when a call fails.</summary>
		UseDefault = Unknown
	}
}
