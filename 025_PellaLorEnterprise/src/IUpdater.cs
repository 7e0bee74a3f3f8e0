/*
 * Declares the updater: update checks and installs chosen by product, update type and language
 * LCID, along with Start and Stop, COM and OWA setup, and repair files handled as raw bytes.
 */
using System;
using System.Data;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for IUpdater.
	/// </summary>
	public interface IUpdater : IConfigurable, IDisposable
	{
		DataSet CheckForUpdates(UpdateProductTypeEnum updateProductType, int languageLCID);
		void Update(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID, bool async);
        /// <summary>
        /// This overload omits async, so the implementation decides whether the update runs
        /// asynchronously.
        /// </summary>
        void Update(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID);
        bool IsUpdateAvailable(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType);
        string UpdateStatus { get; }
        void ConfigureCOM();
		void InstallOWA();
		bool DoStartupCheckForUpdate();
		void Start();
		void Stop();
		/// <summary>
		/// content is out, so it is assigned on every normal return, false included.
		/// </summary>
		bool GetRepairFileRaw(out byte[] content);
		void SetRepairFileRaw(byte[] content);
		void RunRepair();
	}
}
