/*
 * Contract for checking, downloading and applying updates per product and release type, with a
 * Start and Stop lifecycle, settings through IConfigurable, and a raw repair file that is read,
 * written and run.
 */
using System.Data;

namespace PellaLor.Enterprise
{	
	/// <summary>
	/// Interface for update that all downloading mechanisms and update mechanisms have to implement.
	/// </summary>
	public interface IUpdater : IConfigurable, System.IDisposable
	{
		DataSet CheckForUpdates(UpdateProductTypeEnum updateProductType, int languageLCID);

		/// <summary>
		/// The overload without the async flag leaves the sync or async choice to the implementer.
		/// </summary>
		void Update(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID, bool async);
		void Update(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID);

		bool IsUpdateAvailable(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType);

		string UpdateStatus
		{
			get;
		}

		void ConfigureCOM();

		void InstallOWA();

		
		bool DoStartupCheckForUpdate();
		
		void Start();

		void Stop();

		/// <summary>
		/// Signals through the bool whether content was got; C# still requires content to be
		/// assigned before any return.
		/// </summary>
		bool GetRepairFileRaw(out byte[] content);
		void SetRepairFileRaw(byte[] content);
		void RunRepair();
	}
}
