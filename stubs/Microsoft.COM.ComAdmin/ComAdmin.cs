// Stand-in for the COM+ administration catalog's interop (Microsoft.COM.ComAdmin over comadmin.dll): the members the older
// Enterprise line's post-installation program (019's COMHelper) calls. No COM+ runs here, so connecting to a machine's
// catalog fails as it does where the COM+ system application is not running.
using System.Runtime.InteropServices;

namespace Microsoft.COM.ComAdmin
{
	public interface COMAdminCatalog
	{
		object Connect(string machineName);
		object GetCollection(string collectionName);
		void ShutdownApplication(string applicationIdOrName);
	}

	public class COMAdminCatalogClass : COMAdminCatalog
	{
		private const int CATALOG_E_NOSERVER = unchecked((int)0x80110401);

		public object Connect(string machineName)
		{
			throw new COMException("The COM+ catalog of " + machineName + " cannot be reached.", CATALOG_E_NOSERVER);
		}

		public object GetCollection(string collectionName)
		{
			throw new COMException("Not connected to a COM+ catalog.", CATALOG_E_NOSERVER);
		}

		public void ShutdownApplication(string applicationIdOrName)
		{
			throw new COMException("Not connected to a COM+ catalog.", CATALOG_E_NOSERVER);
		}
	}

	public interface COMAdminCatalogCollection
	{
		int Count { get; }
		object this[int index] { get; }
		void Populate();
		int SaveChanges();
	}

	public interface COMAdminCatalogObject
	{
		object Name { get; }
		void set_Value(string propertyName, object value);
	}
}
