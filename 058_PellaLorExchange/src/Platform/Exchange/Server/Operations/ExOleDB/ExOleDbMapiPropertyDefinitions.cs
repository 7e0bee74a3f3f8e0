/*
 * Supplies the ExOLEDB field keys that mail code reads and writes through ADODB Fields. Fixed DAV,
 * httpmail, mailheader and Exchange schema names are constants; MAPI property tags are built when
 * the class is initialized. ExOleDbMailboxMail passes these keys to ADOHelper getters and setters,
 * for example for the entry ID, the read flag and the spam confidence level. Nothing here changes
 * after initialization, so there is no call order to keep.
 */
using PellaLor.Common.Net.Mail.Mime.Mapi;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
    /// <summary>
    /// E-mail headers, properties definitions
    /// </summary>
	internal static class ExOleDbMapiPropertyDefinitions
	{
        /// <summary>
        /// SetBypassSCL writes this only when the caller marks the stamp as defined.
        /// </summary>
        internal const string PropJunkEmailMoveStamp = "http://schemas.microsoft.com/exchange/junkemailmovestamp";

        //exchange/MAPI mapi properties
        internal const string PropOutlookFolderClass = "http://schemas.microsoft.com/exchange/outlookfolderclass";
        internal const string PropOutlookMessageClass = "http://schemas.microsoft.com/exchange/outlookmessageclass";
        /// <summary>
        /// Read as a boolean into the cached read state, and written back by the IsRead setter,
        /// which updates the fields before caching the new value.
        /// </summary>
        internal const string PropMailReadFlag = "urn:schemas:httpmail:read";
        internal const string PropMailMessageID = "urn:schemas:mailheader:message-id";
        /// <summary>
        /// This and PropMailFrom hold header-style mailbox lists; InitializeProperties keeps only
        /// the first address parsed from each non-empty value.
        /// </summary>
        internal const string PropMailFromEmail = "urn:schemas:httpmail:fromemail";
        internal const string PropMailFrom = "urn:schemas:httpmail:from";
        /// <summary>
        /// The mail constructor takes this value as its full path and falls back to the path it was
        /// given only when the value is null or empty.
        /// </summary>
        internal const string PropPermanentUrl = "http://schemas.microsoft.com/exchange/permanenturl";
        internal const string PropSinkClass = "http://schemas.microsoft.com/exchange/events/SinkClass";
        internal const string PropPublicFolderEmailAddress = "http://schemas.microsoft.com/exchange/publicfolderemailaddress";

        //DAV mapi properties
        internal const string PropDAVIsFolder = "DAV:isfolder";
        internal const string PropDAVIsHidden = "DAV:ishidden";
        internal const string PropDAVCreationDate = "DAV:creationdate";
        internal const string PropDAVDisplayName = "DAV:displayname";
        internal const string PropDAVContentClass = "DAV:contentclass";
        internal const string PropContentClassMessage = "urn:content-classes:message";
        internal const string PropContentClassDSN = "urn:content-classes:dsn";
        internal const string PropDAVHref = "DAV:href";
        internal const string PropDAVObjectCount = "DAV:objectcount";
        /// <summary>
        /// Its value is cached and returned as ParentFolderID; MoveToFolder replaces the cache with
        /// the destination folder path.
        /// </summary>
        internal const string PropDAVParentName = "DAV:parentname";
        internal const string PropDAVHasSubs = "DAV:hassubs";

        //internet mail mapi properties
        internal const string PropTextDescription = "urn:schemas:httpmail:textdescription";
        internal const string PropDateReceived = "urn:schemas:httpmail:datereceived";
        internal const string PropHasAttachment = "urn:schemas:httpmail:hasattachment";
        internal const string PropSubject = "urn:schemas:mailheader:subject";
        internal const string PropJunkEmail = "urn:schemas:httpmail:junkemail";
        internal const string PropInbox = "urn:schemas:httpmail:inbox";
        internal const string PropDeletedItems = "urn:schemas:httpmail:deleteditems";
        internal const string PropMailboxRoot = "urn:schemas:httpmail:msgfolderroot";

        internal const string PropRescanCount = "http://www.pellalor.com/SEM/rescan/count";
        internal const string PropIsInternalEmail = "http://www.pellalor.com/SEM/received/isinternal";

        /// <summary>
        /// SetBypassSCL writes this and the phishing value below into the two confidence level
        /// properties, then updates the fields; failures are logged rather than thrown.
        /// </summary>
        internal const int NO_SPAM_SCL_VALUE = -1;
		internal const int NO_PHISHING_PCL_VALUE = 1;

        /// <summary>
        /// These are static readonly rather than const because each tag comes from a method call
        /// made when the class is initialized.
        /// </summary>
        internal static readonly string PropTransportHeadersW = MapiPropertyTypeEnum.PidTagTransportMessageHeaders.ToSchemasMapiPropTag();
        internal static readonly string PropEntryID = MapiPropertyTypeEnum.PidTagEntryId.ToSchemasMapiPropTag();
        internal static readonly string PropAssociated = MapiPropertyTypeEnum.PidTagAssociated.ToSchemasMapiPropTag();
        internal static readonly string PropDisplayNameW = MapiPropertyTypeEnum.PidTagDisplayName.ToSchemasMapiPropTag();

        internal static readonly string PropSpamConfidenceLevel = MapiPropertyTypeEnum.PidTagContentFilterSpamConfidenceLevel.ToSchemasMapiPropTag();
		internal static readonly string PropPhishingConfidenceLevel = MapiPropertyTypeEnum.PidTagContentFilterPhishingConfidenceLevel.ToSchemasMapiPropTag();

        internal static readonly string PropMapiSubjectW = MapiPropertyTypeEnum.PidTagSubject.ToSchemasMapiPropTag();
        internal static readonly string PropSenderEmailAddressA =
            MapiPropertyTypeEnum.PidTagSenderEmailAddress.ToSchemasMapiPropTag(MapiDataTypeEnum.PT_STRING8);
        internal static readonly string PropInternetMessageIdA =
            MapiPropertyTypeEnum.PidTagInternetMessageId.ToSchemasMapiPropTag(MapiDataTypeEnum.PT_STRING8);

        /// <summary>
        /// MoveToOtherMailbox copies this binary property to the new record after the stream write,
        /// and only when the source value is not null.
        /// </summary>
        internal static readonly string PropRtfCompressed =
            MapiPropertyTypeEnum.PidTagRtfCompressed.ToSchemasMapiPropTag(MapiDataTypeEnum.PT_BINARY);

        internal static readonly string PropSearchKey = MapiPropertyTypeEnum.PidTagSearchKey.ToSchemasMapiPropTag();

        //for enumerating search folders
        internal static readonly string PropPidTagAdditionalRenEntryIds = MapiPropertyTypeEnum.PidTagAdditionalRenEntryIds.ToSchemasMapiPropTag();

        /// <summary>
        /// Format "D" writes the GUID as hyphenated digits without braces, so the explicit braces
        /// and trailing slash make the prefix end in /{guid}/.
        /// </summary>
        internal static readonly string PS_PUBLIC_STRINGS = @"http://schemas.microsoft.com/mapi/string/{" + EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS.ToString("D") + @"}/";
        internal static readonly string PS_INTERNET_HEADERS = @"http://schemas.microsoft.com/mapi/string/{" + EWSMapiPropertyDefinitions.PS_INTERNET_HEADERS_STRINGS.ToString("D") + @"}/";
    }
}
