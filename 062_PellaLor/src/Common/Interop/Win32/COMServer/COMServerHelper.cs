namespace PellaLor.Common.Interop.Win32.COMServer
{
  using System;
  using System.Reflection;
  using System.Runtime.InteropServices;

  using Microsoft.Win32;

  /// <summary>
  /// Registers COM classes in the registry as regasm does (the class, its ProgID and the registration functions of the
  /// type), and a class as served by a local server program.
  /// </summary>
  public static class COMServerHelper
  {
    /// <summary>
    /// Registers the class under its CLSID and ProgID, then runs its [ComRegisterFunction] methods.
    /// </summary>
    public static void RegisterCOMObject(Type type)
    {
      string classID = GetClassID(type);
      string progID = Marshal.GenerateProgIdForType(type);
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + classID))
      using (RegistryKey progIDKey = key.CreateSubKey("ProgId"))
      {
        key.SetValue(null, type.FullName);
        progIDKey.SetValue(null, progID);
      }
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progID))
      using (RegistryKey classIDKey = key.CreateSubKey("CLSID"))
      {
        key.SetValue(null, type.FullName);
        classIDKey.SetValue(null, classID);
      }

      InvokeRegistrationFunctions(type, typeof(ComRegisterFunctionAttribute));
    }

    /// <summary>
    /// Runs the class's [ComUnregisterFunction] methods, then removes its CLSID and ProgID.
    /// </summary>
    public static void UnRegisterCOMObject(Type type)
    {
      InvokeRegistrationFunctions(type, typeof(ComUnregisterFunctionAttribute));

      Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + GetClassID(type), false);
      Registry.ClassesRoot.DeleteSubKeyTree(Marshal.GenerateProgIdForType(type), false);
    }

    /// <summary>
    /// Has the class served by the program (LocalServer32) instead of in process (InprocServer32, as regasm writes it).
    /// </summary>
    public static void RegasmRegisterLocalServer(Type type, string exePath)
    {
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + GetClassID(type)))
      using (RegistryKey localServer = key.CreateSubKey("LocalServer32"))
      {
        key.DeleteSubKeyTree("InprocServer32", false);
        localServer.SetValue(null, exePath);
      }
    }

    /// <summary>
    /// Removes the class's local server.
    /// </summary>
    public static void RegasmUnregisterLocalServer(Type type)
    {
      Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + GetClassID(type) + @"\LocalServer32", false);
    }

    private static string GetClassID(Type type)
    {
      return type.GUID.ToString("B").ToUpperInvariant();
    }

    private static void InvokeRegistrationFunctions(Type type, Type attributeType)
    {
      foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
      {
        if (method.IsDefined(attributeType, false))
        {
          method.Invoke(null, new object[] { type });
        }
      }
    }
  }
}
