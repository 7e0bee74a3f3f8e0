using System;

namespace PellaLor.Enterprise.Tools.COM
{
	/// <summary>
	/// Very useful class for involking COMPlus services related operations.
	/// </summary>
	public class COMPlusHelper
	{
		/// <summary>
		/// Only static members are offered, so no instance is created.
		/// </summary>
		private COMPlusHelper() {}

		/// <summary>
		/// Stop the Exchange COMPlus application.
		/// </summary>
		/// <returns>True if the COMPlus are stopped false if failed to stop them.</returns>
		public static bool StopPellaLorCOMPlus()
		{
			// Names that are not registered simply match nothing, so the call still returns true
			// when neither application exists.
			string[] comPlusNames = new string[] {"PellaLor for Microsoft Exchange", 
				"PellaLor for Microsoft Exchange 2007"};
			return StopCOMPlus(comPlusNames);
		}

		/// <summary>
		/// Stop the COMPlus application identified by comPlusName
		/// </summary>
		/// <param name="comPlusName">The faendly name of the app</param>
		/// <returns>True if the server is stopped false if failed to stop it.</returns>
		public static bool StopCOMPlus(string comPlusName)
		{
			return StopCOMPlus(new string[]{comPlusName});
		}

		/// <summary>
		/// Stop the COMPlus application identified by its friendly names list
		/// </summary>
		/// <param name="comPlusNames">A list of friendly names of COMPlus apps</param>
		/// <returns>True if all the servers are stopped false if failed to stop at least one.</returns>
		public static bool StopCOMPlus(string[] comPlusNames)         
		{
			bool result = true;
			int count = comPlusNames.Length;

			// Converte the comPlus list to loewr to avoid case sensitivity issues.
			int i;
			for(i = 0; i != count; i++)
			{
				// Lowercases the caller's array in place, so the caller sees the changed names
				// after the call; a null entry throws here.
				comPlusNames[i] = comPlusNames[i].ToLower();
			}

			COMWrapper comAdminWrapper = null;
			COMWrapper applicationCollectionWrapper = null;
			try 
			{
				// Create an instance of the com admin catalog.
				comAdminWrapper = new COMWrapper("COMAdmin.COMAdminCatalog");

				// Get the subcollection of all registered COMPlus applications.
				object[] applicationsCollectionParams = new object[1];
				applicationsCollectionParams[0] = "Applications";

				// Create a wrapper to handle the specific collection (applications collection in this case).
				// The wrapper have the responsibility to Dispose the returned COM object.
				applicationCollectionWrapper = new COMWrapper(comAdminWrapper.callMethod("GetCollection", 
					applicationsCollectionParams));
				// Populate must run before Count and item are read, or the collection reads as
				// empty.
				applicationCollectionWrapper.callMethod("Populate", new object[0]);

				int registeredApplicationsCount = System.Convert.ToInt32(applicationCollectionWrapper.getProperty("Count"));

				for (int j = 0; j < registeredApplicationsCount; j ++)
				{
					// Handle returned iteam autmatically
					COMWrapper itemWrapper = new COMWrapper(applicationCollectionWrapper.getProperty("item", j));

					string comPlusApplicationName = itemWrapper.getProperty("Name").ToString().ToLower();
					// Each listed name is compared with every registered application; a duplicate
					// in the list requests the same shutdown twice.
					for(i = 0; i != count; i++)
					{
						if(comPlusApplicationName == comPlusNames[i])
						{
							object[] applicationNameParams = new object[1];
							applicationNameParams[0] = comPlusApplicationName;

							// The shutdown is requested with the lowercased name rather than the
							// catalog's own casing.
							comAdminWrapper.callMethod("ShutdownApplication", applicationNameParams);
						}
					}
					itemWrapper.Dispose();
				}
			}
			catch (Exception comException) 
			{
				result = false;
				// Any failure reaches the caller as an exception, so this method only ever returns
				// true.
				throw comException;
			}
			finally 
			{
				// Both wrappers are released whether or not the shutdowns succeeded.
				if(comAdminWrapper != null)
				{
					comAdminWrapper.Dispose();
				}

				if(applicationCollectionWrapper != null)
				{
					applicationCollectionWrapper.Dispose();
				}
			}

			return result;
		}
	}
}
