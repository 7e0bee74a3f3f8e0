using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PellaLor.Common.Interop.Win32.COMServer
{
    /// <summary>
    /// Registers the classes of an out-of-process COM server as regasm does: RegisterCOMObject runs the class's
    /// [ComRegisterFunction] methods, which register the server's program (RegasmRegisterLocalServer:
    /// HKEY_CLASSES_ROOT\CLSID\{class ID} with its ProgID and LocalServer32, and the ProgID's CLSID);
    /// UnRegisterCOMObject runs its [ComUnregisterFunction] methods, which remove them again.
    /// </summary>
    public static class COMServerHelper
    {
        public static void RegisterCOMObject(Type type)
        {
            InvokeRegistrationFunctions(type, typeof(ComRegisterFunctionAttribute));
        }

        public static void UnRegisterCOMObject(Type type)
        {
            InvokeRegistrationFunctions(type, typeof(ComUnregisterFunctionAttribute));
        }

        /// <summary>
        /// Registers the class as served by the program.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type type, string serverProgram)
        {
            string progID = Marshal.GenerateProgIdForType(type);
            using (RegistryKey classKey = Registry.ClassesRoot.CreateSubKey(ClassKeyPath(type)))
            {
                classKey.SetValue(string.Empty, type.FullName);
                using (RegistryKey localServer = classKey.CreateSubKey("LocalServer32"))
                {
                    localServer.SetValue(string.Empty, serverProgram);
                }
                using (RegistryKey progIDKey = classKey.CreateSubKey("ProgId"))
                {
                    progIDKey.SetValue(string.Empty, progID);
                }
            }
            using (RegistryKey progIDClass = Registry.ClassesRoot.CreateSubKey(progID + "\\CLSID"))
            {
                progIDClass.SetValue(string.Empty, type.GUID.ToString("B").ToUpperInvariant());
            }
        }

        /// <summary>
        /// Removes the registration of the class.
        /// </summary>
        public static void RegasmUnregisterLocalServer(Type type)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(ClassKeyPath(type), false);
            Registry.ClassesRoot.DeleteSubKeyTree(Marshal.GenerateProgIdForType(type), false);
        }

        private static string ClassKeyPath(Type type)
        {
            return "CLSID\\" + type.GUID.ToString("B").ToUpperInvariant();
        }

        private static void InvokeRegistrationFunctions(Type type, Type attribute)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (method.IsDefined(attribute, false))
                {
                    method.Invoke(null, new object[] { type });
                }
            }
        }
    }
}
