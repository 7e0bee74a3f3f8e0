/// <summary>
/// Each new instance initializes the license runtime, but type initialization first compares a
/// salted hash of a resolved assembly's public key token with a stored value.
/// </summary>
internal class ILLicenseModule {
    public ILLicenseModule() {
        LicenseRuntime.Initialize();
    }
    static ILLicenseModule() {
        if (Protection.IntegrityHelper.ComputeHash(System.Convert.ToBase64String(System.Type.GetTypeFromHandle(TypeResolution.TypeHandleResolver.Resolve(33554447)).Assembly.GetName().GetPublicKeyToken()), "emV3ugsoB") != "IrlnHVvQz5JHObW3hiPxiaRppsMYC5xxuZVUPYuQ9m8=") {
            // On mismatch the static constructor never returns, so the constructor body never
            // runs.
            while (true) {
                Protection.IntegrityHelper.Stall();
            }
        }
    }
}
