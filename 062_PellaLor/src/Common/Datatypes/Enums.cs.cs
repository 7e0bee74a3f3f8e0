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
		/// The name the Windows Update list of 044 gives <see cref="Unknown"/>.
		/// </summary>
		Unassigned = Unknown,
		/// <summary>
		/// Other names of Unknown that callers use: not decided yet, or not available.
		/// </summary>
		Undefined = Unknown,
		NA = Unknown,
		/// <summary>
		/// The name the cluster object manager of 044 and the content filter give <see cref="Unknown"/>: not read yet.
		/// </summary>
		Unset = Unknown,
		/// <summary>
		/// The name the client cookie data of 042 gives <see cref="Unknown"/>: neither the session nor the persistent
		/// store is chosen, so both are looked at.
		/// </summary>
		UseDefault = Unknown,
		/// <summary>
		/// The name the search control of 042 gives <see cref="Unknown"/>: not set by the page, so the default applies.
		/// </summary>
		NotSet = Unknown,
		/// <summary>
		/// The name the routing entries of 017 give <see cref="Unknown"/>: the JSON attribute was not read.
		/// </summary>
		TriStateNotSet = Unknown,
		/// <summary>
		/// The name the request context of 045 gives <see cref="Unknown"/> when it reads the client cookie data:
		/// neither store is chosen, so both are looked at (as <see cref="UseDefault"/>).
		/// </summary>
		NotSpecified = Unknown,
		/// <summary>
		/// The name the Exchange integration manager (058) gives <see cref="Unknown"/>: the local Exchange server's
		/// registration could not be retrieved.
		/// </summary>
		Null = Unknown,
		/// <summary>
		/// The name the queue decoder of 017 gives <see cref="Unknown"/>: neither kind of queue file is decided yet, so
		/// both are searched.
		/// </summary>
		Both = Unknown,
		/// <summary>
		/// The name the event sink's filter result of 044 gives <see cref="Unknown"/>: the sink keeps the mail's read state as it is.
		/// </summary>
		DoNotCare = Unknown,
		/// <summary>
		/// The names the Exchange edition (058) gives the three states: not determined yet, yes or supported, no or not supported.
		/// </summary>
		Undetermined = Unknown,
		Yes = True,
		Supported = True,
		No = False,
		NotSupported = False,
		/// <summary>
		/// The names of the SMTP edition (032): its recipient test's results and its cluster manager's answer whether
		/// this machine is the cluster's server.
		/// </summary>
		eUnknown = Unknown,
		eFalse = False,
		eTrue = True,
		/// <summary>
		/// The SMTP edition's answer for a recipient whose test at its mail server was queued (032): not known yet.
		/// </summary>
		Dynamic = Unknown
	}
}
