namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data
{
	/// <summary>
	/// A connection to the quarantine database, handed out by
	/// <see cref="IQuarantineServerDataProvider.GetQuarantineDatabaseConnection"/> and passed back to
	/// the provider that created it; only that provider reads the connection inside.
	/// </summary>
	internal interface IQuarantineDatabaseConnection
	{
	}
}
