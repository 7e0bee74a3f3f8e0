namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data
{
	using System;

	/// <summary>
	/// Represents a connection to the Quarantine database.
	/// </summary>
	/// <typeparam name="TCONNECTION">
	/// Connection object type to InnerConnection object.
	/// </typeparam>
	internal sealed class QuarantineDatabaseConnection<TCONNECTION> : IQuarantineDatabaseConnection
	{
		/// <summary>
		/// Gets the inner connection object of the Quarantine data provider.
		/// </summary>
		/// <remarks>
		/// NEVER make this read-only field public; this is why it does not
		/// have any get/set accessor functions.
		/// </remarks>
		internal readonly TCONNECTION InnerConnection;

		#region Object function declarations

		/// <summary>
		/// Creates new instance of the <see cref="QuarantineDatabaseConnection{TCONNECTION}"/> class.
		/// </summary>
		/// <param name="connection">Connection to the Quarantine database.</param>
		internal QuarantineDatabaseConnection(TCONNECTION connection)
		{
			// The wrapper only carries the connection; it never opens, closes or disposes it, so
			// ownership stays with the provider that created it and
			// ReleaseQuarantineDatabaseConnection must be called to free it.
			this.InnerConnection = connection;
		}

		#endregion
	}
}
