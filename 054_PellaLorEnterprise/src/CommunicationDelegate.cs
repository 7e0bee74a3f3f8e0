namespace PellaLor.Enterprise
{
	/// <summary>
	/// The callback delegate to let other thread check if the calling thread should stop.
	/// </summary>
	internal delegate bool CommunicationDelegate();
}
