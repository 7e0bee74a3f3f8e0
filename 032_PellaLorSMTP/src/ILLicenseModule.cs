/// <summary>
/// Internal class whose only member is a public parameterless constructor that does nothing.
/// </summary>
internal class ILLicenseModule
{
	#region Methods
	public ILLicenseModule()
	{
	}
	#endregion
}
