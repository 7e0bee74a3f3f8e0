using System;
using PellaLor.Exchange.Platform.Exchange.Sink;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data
{
    /// <summary>
    ///   Data manager of the extended SMTP filtering service.
    /// </summary>
    public sealed class ExtendedSMTPFilteringServiceDataManager : ExtendedSMTPFilteringDataManager<IExchangeUser, Byte[], EventSinkExtendedSMTPFilteringReportEmailData, ExtendedSMTPFilteringServiceDataManager, IExtendedSMTPFilteringDataProvider<IExchangeUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData>>
    {
        #region Constructors ----------------------------------------------------

        /// <summary>
        ///   Creates the data manager
        /// </summary>
        public ExtendedSMTPFilteringServiceDataManager() : base()
        {
        }

        #endregion Constructors -------------------------------------------------
    }
}
