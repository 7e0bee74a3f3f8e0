/*
 * Touch and Log have empty bodies, so the calls made to them elsewhere have no effect.
 */
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Resources;
using System.Security.Cryptography;

internal class RuntimeInit
{
    private static bool initialized;

    internal static void Touch() { }

    internal static void Log(string message) { }
}
