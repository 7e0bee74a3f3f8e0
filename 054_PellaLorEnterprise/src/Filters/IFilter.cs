using System;


namespace PellaLor.Enterprise.Filters
{
    /// <summary>
    /// Description of response of a filter function
    /// </summary>
    public enum FILTER_RESPONSE : short
    {
        /// <summary>
        /// The underlying type is short, so the values must stay within its range; adUnknown is the
        /// only negative value.
        /// </summary>
        adUnknown = -1,
        adUnspecified = 0,
        adIgnore = 2,
        adBlock = 4,
        adDelete = 8,
        /// <summary>
        /// Values from 16 up mirror the four values below them, shifted left by three bits, as the
        /// user's own choice; adUserBlock (64) is adBlock (4) times 16.
        /// </summary>
        adUserUnspecified = 16,
        adUserIgnore = 32,
        adUserBlock = 64,
        adUserDelete = 128
    }

    /// <summary>
    /// Summary description for IFilter.
    /// </summary>
    public interface IFilter : MailServer.IModule, Enterprise.ICaching, IDisposable
    {
        /// <summary>
        /// The string to be shown when using this filter for administration purpose.
        /// It can be the XML-path of the filters configuration web-page.
        /// </summary>
        string FilterAdmin{get;}
        /// <summary>
        /// The string to be shown when using this filter for user-administration purpose in
        /// SEMEngine admin.
        /// It can be the XML-path of the filters configuration web-page.
        /// </summary>
        string FilterUserAdmin{get;}
        /// <summary>
        /// Boolean value for hiding the given filter from listing.
        /// </summary>
        bool FilterHide{
            // Unlike the other filter properties, this one can be set, so a caller may hide a
            // filter at run time.
            get;
            set;
        }
        /// <summary>
        /// Boolean value for 64 bit compatability
        /// True == is compatible
        /// False == needs 32bit running applications
        /// </summary>
        bool Is64BitCompatible {get;set;}

        /// <summary>
        /// This property is used by the mailserver-core to determind the order the filters are
        /// processed. Lower value means processed earlier.
        /// </summary>
        int DefaultFilterOrder{get;}
        /// <summary>
        /// This property is used by the mailserver-core to determind if the filterResult should be
        /// cached. (All filters belonging to the same group resultset are cached.)
        /// </summary>
        bool CacheResult{get;}
    }


    /// interface must be implemented by all filter results
    public interface IFilterResult
    {
        /// <summary>
        /// Result of the filter processing based on the Message rec'd
        /// </summary>
        FILTER_RESPONSE Result{get;set;}
        /// <summary>
        /// Has the same FILTER_RESPONSE type as Result and is kept in a separate slot.
        /// </summary>
        FILTER_RESPONSE PostResult{get;set;}

        /// <summary>
        /// The writeEml flag is passed through to IHeader.WriteEml for each header.
        /// </summary>
        void SetHeader(string key, string value, bool writeEml);

        PellaLor.Enterprise.MailServer.IHeader[] GetHeaders();
    }
}
