namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Statistics
{
    #region Enums
    public enum ExtendedSMTPFilteringGraphTypeEnum : byte
    {
        /// <summary>
        /// Values start at 1, so a default of 0 names no graph type.
        /// </summary>
        Spline = 1
    }

    public enum ExtendedSMTPFilteringStatisticsDataTypeEnum
    {
        /// <summary>
        /// All emails
        /// </summary>
        All = 1,

        /// <summary>
        /// Emails sent by intelligent routing
        /// </summary>
        IntelligentRouting,
        
        /// <summary>
        /// Emails sent by catch all addressing
        /// </summary>
        CatchAll,

        /// <summary>
        /// Emails sent by wildcard addressing
        /// </summary>
        WildcardAddressing
    }

    #endregion Enums
}
