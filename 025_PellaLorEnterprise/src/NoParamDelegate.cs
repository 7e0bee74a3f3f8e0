namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for NoParamDelegate.
	/// </summary>
	public delegate void NoParamDelegate();
}
