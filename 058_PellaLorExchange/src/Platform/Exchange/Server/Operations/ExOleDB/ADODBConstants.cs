/*
 * Holds ExOLEDB constants: an options value of -1 and the OLE DB provider name.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
    internal static class ADODBConstants
    {
        internal const int NoOptions = -1;
        internal const string EXOLEDB_PROVIDER = "ExOLEDB.DataSource";
    }
}
