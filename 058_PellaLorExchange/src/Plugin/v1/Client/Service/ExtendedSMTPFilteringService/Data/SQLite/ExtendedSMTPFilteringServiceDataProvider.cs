using System;
using PellaLor.Exchange.Platform.Exchange.Sink;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data.SQLite
{
    /// <summary>
    ///   SQLite data provider of the extended SMTP filtering service.
    /// </summary>
    internal sealed class ExtendedSMTPFilteringServiceDataProvider : ExtendedSMTPFilteringDataProvider<IExchangeUser, Byte[], EventSinkExtendedSMTPFilteringReportEmailData, ExtendedSMTPFilteringServiceDataManager, IExtendedSMTPFilteringDataProvider<IExchangeUser, byte[], EventSinkExtendedSMTPFilteringReportEmailData>>
    {
        #region Constructors ----------------------------------------------------
        /// <summary>
        ///   Creates an instance of the SQLite data provider
        /// </summary>
        public ExtendedSMTPFilteringServiceDataProvider() : base()
        {
        }
        #endregion Constructors -------------------------------------------------
    }
}
