using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
	[ComVisible(false)]
	public enum TriState : sbyte
	{
		/// <summary>
		/// Signed byte so that Unknown can be -1 and kept apart from False.
		/// </summary>
		Unknown = -1,
		False = 0,
		True = 1,
		/// <summary>
		/// The name the enterprise engine's Windows Update list gives <see cref="Unknown"/>.
		/// </summary>
		Unassigned = Unknown,
		/// <summary>
		/// Other names of Unknown that callers use: not decided yet, or not available.
		/// </summary>
		Undefined = Unknown,
		NA = Unknown,
		/// <summary>
		/// The name the enterprise engine's cluster object manager and the content filter give <see cref="Unknown"/>: not read yet.
		/// </summary>
		Unset = Unknown,
		/// <summary>
		/// The name the web controls' client cookie data gives <see cref="Unknown"/>: neither the session nor the persistent
		/// store is chosen, so both are looked at.
		/// </summary>
		UseDefault = Unknown,
		/// <summary>
		/// The name the web controls' search control gives <see cref="Unknown"/>: not set by the page, so the default applies.
		/// </summary>
		NotSet = Unknown,
		/// <summary>
		/// The name the Mail Gateway's routing entries give <see cref="Unknown"/>: the JSON attribute was not read.
		/// </summary>
		TriStateNotSet = Unknown,
		/// <summary>
		/// The name the enterprise administration's request context gives <see cref="Unknown"/> when it reads the client cookie data:
		/// neither store is chosen, so both are looked at (as <see cref="UseDefault"/>).
		/// </summary>
		NotSpecified = Unknown,
		/// <summary>
		/// The name the Exchange integration manager gives <see cref="Unknown"/>: the local Exchange server's
		/// registration could not be retrieved.
		/// </summary>
		Null = Unknown,
		/// <summary>
		/// The name the Mail Gateway's queue decoder gives <see cref="Unknown"/>: neither kind of queue file is decided yet, so
		/// both are searched.
		/// </summary>
		Both = Unknown,
		/// <summary>
		/// The name the enterprise event sink's filter result gives <see cref="Unknown"/>: the sink keeps the mail's read state as it is.
		/// </summary>
		DoNotCare = Unknown,
		/// <summary>
		/// The names the Exchange edition gives the three states: not determined yet, yes or supported, no or not supported.
		/// </summary>
		Undetermined = Unknown,
		Yes = True,
		Supported = True,
		No = False,
		NotSupported = False,
		/// <summary>
		/// The names of the SMTP edition: its recipient test's results and its cluster manager's answer whether
		/// this machine is the cluster's server.
		/// </summary>
		eUnknown = Unknown,
		eFalse = False,
		eTrue = True,
		/// <summary>
		/// The SMTP edition's answer for a recipient whose test at its mail server was queued: not known yet.
		/// </summary>
		Dynamic = Unknown
	}
}
