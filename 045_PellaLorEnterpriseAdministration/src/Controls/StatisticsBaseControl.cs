/*
 * Base for statistics controls. It keeps the filter values (mail direction, policy, user, tooltip
 * flag) in view state and the date range and statistics type in plain fields. On first read it
 * loads the user's time zone and the statistics lists from the cache manager, then keeps each one
 * for the life of the instance. Because the lists stay cached once loaded, StatisticsType,
 * StartDate, EndDate and the filters must be set before TotalStatistics or PeriodStatistics is
 * first read. It also builds tooltips and can swap icon placeholders in the text for image tags.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Data.Statistics.Visualization;

namespace PellaLor.Enterprise.Administration.Controls
{
    public class StatisticsBaseControl : BaseControl
    {
        #region Constants

        /// <summary>
        /// Bit flags, so a period value can be combined with Mailbox. Each member is a distinct
        /// power of two within a byte.
        /// </summary>
        [Flags]
        public enum StatisticsTypeEnum : byte
        {
            Last24Hours = 1,
            LastWeek = 2,
            LastMonth = 4,
            Custom = 8,
            Mailbox = 16,
        }

        protected const int TOOLTIP_DELAY_SECONDS = 600;

        #endregion

        #region Fields

        private TimeZoneEx _userTimeZone = null;
        /// <summary>
        /// Defaults to the last 24 hours until a derived control sets StatisticsType.
        /// </summary>
        private StatisticsTypeEnum _statisticsType = StatisticsTypeEnum.Last24Hours;

        /// <summary>
        /// Both dates stay at DateTime.MinValue until set. They live only in fields, not in view
        /// state, so they must be assigned again on each request before PeriodStatistics is read.
        /// </summary>
        private DateTime _startDate = DateTime.MinValue;
        private DateTime _endDate = DateTime.MinValue;

        private PeriodStatisticsList _totalStatistics = null;
        private PeriodStatisticsList _periodStatistics = null;
        private GlobalCommunityStatisticsContainer _globalCommunityStatistics = null;

        #endregion

        protected StatisticsBaseControl()
        {
        }

        #region Protected Properties

        /// <summary>
        /// Fetched from the security manager on first use and reused for every later query made by
        /// this instance.
        /// </summary>
        protected TimeZoneEx UserTimeZone
        {
            get
            {
                if (_userTimeZone == null)
                {
                    _userTimeZone = EnterpriseSecurityManager.GetUserTimeZone();
                }
                return _userTimeZone;
            }
        }

        protected GlobalCommunityStatisticsContainer GlobalCommunityStatistics
        {
            get
            {
                if (_globalCommunityStatistics == null)
                {
                    // Execute queries
                    _globalCommunityStatistics = EnterpriseCacheManager.GetGlobalCommunityStatistics();
                }

                return _globalCommunityStatistics;
            }
        }

        /// <summary>
        /// Statistics over the whole time range (MinValue to MaxValue) for the current usergroup,
        /// policy and direction, loaded once per instance.
        /// </summary>
        protected PeriodStatisticsList TotalStatistics
        {
            get
            {
                if (_totalStatistics == null)
                {
                    // Outside mailbox mode the user filter passed is Guid.Empty, not UniqueUserID.
                    if (!IsStatisticsType(StatisticsTypeEnum.Mailbox))
                    {
                        // Execute queries
                        _totalStatistics = EnterpriseCacheManager.GetPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, UsergroupID, PolicyGUID, Guid.Empty, MailDirection, UserTimeZone);
                    }
                    else
                    {
                        // In mailbox mode with no user chosen, no query is made and an empty list
                        // is cached instead.
                        if (UniqueUserID != Guid.Empty)
                        {
                            // Execute queries
                            _totalStatistics = EnterpriseCacheManager.GetPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, UsergroupID, PolicyGUID, UniqueUserID, MailDirection, UserTimeZone);
                        }
                        else
                        {
                            // Nothing
                            _totalStatistics = new PeriodStatisticsList();
                        }
                    }
                }
                return _totalStatistics;
            }
        }

        /// <summary>
        /// Unlike TotalStatistics, this always passes UniqueUserID and the StartDate to EndDate
        /// range, whatever the statistics type is.
        /// </summary>
        protected PeriodStatisticsList PeriodStatistics
        {
            get
            {
                if (_periodStatistics == null)
                {
                    // Execute queries
                    _periodStatistics = EnterpriseCacheManager.GetPeriodStatistics(StartDate, EndDate, UsergroupID, PolicyGUID, UniqueUserID, MailDirection, UserTimeZone);
                }

                return _periodStatistics;
            }
        }

        #endregion

        #region View State Properties

        /// <summary>
        /// Stored in view state so the value survives postbacks; it is Inbound when never set.
        /// </summary>
        public MailDirectionEnum MailDirection
        {
            get
            {
                return GetViewStateValue<MailDirectionEnum>("MailDirection", MailDirectionEnum.Inbound);
            }
            set
            {
                SetViewStateValue<MailDirectionEnum>("MailDirection", value);
            }
        }

        /// <summary>
        /// Stored in view state; it is true when never set.
        /// </summary>
        public bool IncludeToolTip
        {
            get
            {
                return GetBooleanViewState("IncludeToolTip", true);
            }
            set
            {
                SetBooleanViewState("IncludeToolTip", value);
            }
        }

        /// <summary>
        /// Defaults to Guid.Empty, which is also what ResetValues restores.
        /// </summary>
        public Guid PolicyGUID
        {
            get
            {
                return GetGuidViewState("PolicyGUID", Guid.Empty);
            }
            set
            {
                SetGuidViewState("PolicyGUID", value);
            }
        }

        public Guid UniqueUserID
        {
            get
            {
                return GetGuidViewState("UniqueUserID", Guid.Empty);
            }
            set
            {
                SetGuidViewState("UniqueUserID", value);
            }
        }
        #endregion End View State Properties

        #region Public properties

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
            }
        }

        public StatisticsTypeEnum StatisticsType
        {
            get
            {
                return _statisticsType;
            }
            set
            {
                _statisticsType = value;
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// True only when every bit of the argument is set in StatisticsType. Example:
        /// LastWeek|Mailbox is 2|16 = 18. For Mailbox, 18 &amp; 16 = 16, which equals 16, so the
        /// result is true. For LastMonth, 18 &amp; 4 = 0, which is not 4, so the result is false.
        /// </summary>
        protected bool IsStatisticsType(StatisticsTypeEnum statisticsType)
        {
            return (byte)((byte)StatisticsType & (byte)statisticsType) == (byte)statisticsType;
        }
        #endregion

        #region Creating tooltip
        /// <summary>
        /// Builds a tooltip tied by client ID to the control it describes, with the title and
        /// description given.
        /// </summary>
        protected static ExToolTip CreateToopTipControl(string clientID, string title, string description)
        {
            ExToolTip toopTip = new ExToolTip();

            toopTip.DelayMilliseconds = TOOLTIP_DELAY_SECONDS;
            toopTip.ToolTipControlClientID = clientID;
            toopTip.Title = title;
            toopTip.ToolTip = description;

            return toopTip;
        }

        /// <summary>
        /// Starts from the plain tooltip for the list's client ID, then overwrites its text. The
        /// new text is the description run through Functions.Replace with pairs that match each
        /// icon placeholder to an image tag. Each tag's URL comes from the list data and is passed
        /// through XHTML_UrlEncode.
        /// </summary>
        protected static ExToolTip CreateToopTipControl(ListData lstData, string title, string description)
        {
            ExToolTip toopTip = CreateToopTipControl(lstData.ClientID, title, description);

            toopTip.ToolTip = Functions.Replace(description, new IPair<string, string>[] 
			{
                new Pair<string, string>("|PROCESSEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.ProcessedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
                new Pair<string, string>("|BLOCKEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.BlockedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
                new Pair<string, string>("|IGNOREDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.IgnoredIconUrl) + "' style='float:left;padding-right:2px;'/>"),
                new Pair<string, string>("|RATIOICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.SpamRatioIconUrl) + "' style='float:left;padding-right:2px;'/>"),
                new Pair<string, string>("|MONEYSAVEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.MoneySavedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
                new Pair<string, string>("|TIMESAVEDICON|", "<img src='" + ASPNetHelper.XHTML_UrlEncode(lstData.TimeSavedIconUrl) + "' style='float:left;padding-right:2px;'/>"),
            });

            return toopTip;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Resets the policy and the user
        /// </summary>
        public virtual void ResetValues()
        {
            // Only the view-state filters are cleared. The date range, the statistics type and any
            // statistics already loaded by this instance are kept.
            this.PolicyGUID = Guid.Empty;
            this.UniqueUserID = Guid.Empty;
        }
        #endregion
    }
}
