namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Defines the bitmap values for result of the filtering process of a message
	/// </summary>
	public enum FILTER_RESPONSE : short
	{
		/// <summary>indicates that a filter is not runned on some specific message, but other filters might have
		    /// information to match on the messsage
		    /// </summary>
		    adUnknown			 = -1,
		/// <summary>Indicates that the result of a filter process is not sure, the filter did scan this message but
		    /// could not concider it spam. This is different from not knowing, since a filter has been involved.
		    /// <seealso cref="IFilter"></seealso>
		    /// </summary>
		    adUnspecified		 = 0,
		/// <summary>Indicates that the result of a filter process concidered this message spam, but our pretrained policy
		    /// tells the filtering system to ignore it, so just save it for later-stage filtering to inspect
		    /// </summary>
		    adIgnore			 = 2,
		/// <summary>Indicates that the result of a filter process concidered this message spam and recomend that we block
		    /// this message, but not delete it, so just tag it as spam.
		    /// <seealso cref="IFilter"></seealso>
		    /// </summary>
		    adBlock			     = 4,
		/// <summary>Indicates that the result of a filter process concidered this message spam, and recomend that our
		    /// pretrained policy tells the filtering system to delete it, so just tag it as spam
		    /// <seealso cref="IFilter"></seealso>
		    /// </summary>
		    adDelete			 = 8,
		/// <summary>Indicates that a user has explicitly clarified that the system should not filter this message based
		    /// on his preferences
		    /// <seealso cref="IFilter"></seealso>
		    /// </summary>
		    adUserUnspecified   = 16,
		/// <summary>Indicates that a user has explicitly clarified that the system should ignore this message based
		    /// on his preferences
		    /// <seealso cref="IFilter"></seealso>
		    /// </summary>
		    adUserIgnore		 = 32,
		/// <summary>Indicates that a user has explicitly clarified that the system should block this message based
		    /// on his preferences
		    /// <seealso cref="IFilter"></seealso>
		    /// </summary>
		    adUserBlock		 = 64,
		/// <summary>Indicates that a user has explicitly clarified that the system should delete this message based
		    /// on his preferences
		    /// <seealso cref="IFilter"></seealso>
		    /// </summary>
		    adUserDelete		 = 128,
		    // The names the Exchange connector gives the verdicts.
		    PASS				 = adIgnore,
		    BLOCK				 = adBlock,
		    DELETE				 = adDelete,
		    // The names the SQL Server and SQLite data providers give the verdicts they count; those they tell apart in one
		    // statement have values of their own.
		    OK					 = adUnspecified,
		    NOTSPAM			 = adUnspecified,
		    NONE				 = adUnknown,
		    IGNORE				 = adIgnore,
		    SPAM				 = adBlock,
		    SPAM_FROM_GALROTRO	 = adIgnore,
		    TRUSTED			 = 256,
		    SUSPECT			 = 512,
		    SPAM_BY_BLACKLIST	 = 1024,
		    // The names the filters (community, general, language, sender, trusted sender) give their verdicts: no verdict, spam, a sender that must
		    // not be taken for spam or that is trusted (the run stops), a user's own choice, the user's setting that ends
		    // the run without a verdict.
		    RES_OK				 = adUnspecified,
		    NO_ACTION			 = adUnspecified,
		    NOT_APPLIED		 = adUnspecified,
		    RESPONSE_NONE		 = adUnspecified,
		    RES_SPAM			 = adBlock,
		    MAIL_BLOCKED		 = adBlock,
		    MUST_NOT_BE_SPAM	 = adIgnore,
		    RESPONSE_ACCEPT_STOP = TRUSTED,
		    RESPONSE_ACCEPT_CLIENT_OVERRIDE = adUserIgnore,
		    USER_PASS			 = adUserIgnore,
		    USER_BLOCK			 = adUserBlock,
		    DONT_CONTINUE		 = 2048,
		    // The names the antivirus filter gives its verdicts: the mail's infected content replaced (its answer
		    // takes the mail's place), the mail to be deleted, no verdict.
		    MODIFIED			 = adBlock,
		    DELETED			 = adDelete,
		    INCOMPLETE			 = adUnspecified
	}
}
