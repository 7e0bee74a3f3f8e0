/// <summary>
/// Internal class holding only a public parameterless constructor with no body.
/// </summary>
internal class ILLicenseModule
{
    public ILLicenseModule() { }
}
