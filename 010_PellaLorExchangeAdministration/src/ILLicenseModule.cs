/// <summary>
/// Declares an internal class with no members, so its instances carry no state or behavior.
/// </summary>
internal class ILLicenseModule
{
}
