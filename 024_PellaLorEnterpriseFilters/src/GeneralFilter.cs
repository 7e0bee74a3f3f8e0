/*
 * Blocks a message when this filter is enabled, set to process only mails below a size, and the
 * message exceeds that limit; every other case yields NO_ACTION. Per-group settings are
 * GeneralFilterConfiguration objects: LoadSettings reuses the one registered for a group or
 * creates and registers one, and FilterMessage reads the one passed in as its configuration.
 * Display strings come from the TEXT table by index in the GeneralFilter text section, which both
 * admin classes share.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Web.Text;
namespace PellaLor.Enterprise.Filters
{
	public class GeneralFilter : SPAMfilter, IDisposable
	{
		internal const string TEXT_SECTION = "GeneralFilter";
		internal const int DEFAULT_FILTER_ORDER = 3;
		/// <summary>
		/// Entries are addressed by index here and in both admin classes, so inserting or
		/// reordering entries shifts every lookup.
		/// </summary>
		internal static readonly string[] TEXT = 
					{	"Disable",
						"Enable",
						"Mails of every size ",
						"Process only mails below size ",
						"Please enter any number from 1 to 99999",
						"Filter mail type settings",
						"Please select the type of mails you want to be processed by this filter:<br/>",
						"Filter enable and disable",
						"Please select whether this filter is to be applied or " + "not. If enabled, then only the mails which meets the " + "filter's criteria will be processed (blocked/forwarded/..). ",
						"General Filter Settings",
						"This filter checks comon things like, size etc.",
						"General Filter",
						"User settings not available. Using administrator settings."};

		internal static Guid _moduleGuid;
		private bool _disposed = false;
		private bool _initialized = false;
		private readonly object SyncObject = new object();

		public GeneralFilter()
		{
			LoadSettings();
		}

		~GeneralFilter()
		{
			Dispose(false);
		}

		protected override void LoadSettings(int userGroupID)
		{
			lock(SyncObject)
			{
				GeneralFilterConfiguration filterConfiguration =
					GeneralFilterConfiguration.GetFilterConfiguration(userGroupID);

				// Null means no configuration is registered for the group yet, so a new one is
				// built and registered for later lookups. An existing one only re-reads its stored
				// settings.
				if (filterConfiguration == null)
				{
					filterConfiguration = new GeneralFilterConfiguration(userGroupID);
					FilterConfiguration.SetFilterConfiguration(filterConfiguration);
				}
				else
				{
					filterConfiguration.LoadSettings();
				}
			}
		}

		public override string Translate(string text, int toLangID)
		{
			// Linear search: each entry is resolved in the default language and compared with the
			// input, and the first match is returned in the target language. For example, "Enable"
			// maps through index 1. Text that matches no entry comes back unchanged.
			for(int i = 0, j = TEXT.Length; i != j; i++)
			{
				if(TextResourceBase.GetText(
					TextResourceBase.DEFAULT_LANGUAGE,
					TEXT_SECTION, i, TEXT[i]) == text)
				{
					return TextResourceBase.GetText(toLangID,
						TEXT_SECTION, i, TEXT[i]);
				}
			}
			return text;
		}

		public override string ModuleDescription
		{
			get
			{
				return TextResourceBase.GetText(
					TextResourceBase.DEFAULT_LANGUAGE,
					TEXT_SECTION, 10, TEXT[10]);
			}
		}

		public override string ModuleFullName
		{
			get { return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, 11, TEXT[11]); }
		}

		public override string ModuleShortName
		{
			get { return "sfgenflt"; }
		}

		public override Guid ModuleGUID
		{
			get { return _moduleGuid; }
		}

		public override string FilterAdmin
		{
			get { return "PellaLor.Enterprise.Filters.GeneralFilterAdmin,QuaneTec"; }
		}

		public override string FilterUserAdmin
		{
			get { return "PellaLor.Enterprise.Filters.GeneralFilterUserAdmin,QuaneTec"; }
		}

		public override int DefaultFilterOrder
		{
			get { return DEFAULT_FILTER_ORDER; }
		}

		public override bool CacheResult
		{
			get { return true; }
		}

		public override void FilterMessage(ref IMailMessage pMessage,
			ref StringDictionary pFilterProperties,
			ref IFilterConfiguration filterConfig,
			ref IFilterResult filterResult)
		{
			GeneralFilterConfiguration generalFilterConfig =
				(GeneralFilterConfiguration) filterConfig;

			if (pMessage == null)
			{
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Message is null"));
				filterResult.Result = FILTER_RESPONSE.NO_ACTION;
				return;
			}

			// Only DISABLED skips the size rule; an UNKNOWN status falls through to it.
			if (generalFilterConfig.FilterEnableStatus ==
				GeneralFilterConfiguration.FILTER_ENABLE_STATUS.DISABLED)
			{
				filterResult.Result = FILTER_RESPONSE.NO_ACTION;
				return;
			}

            // MailMaxSize holds stored kilobytes times 1024, so with a stored limit of 250 a Size
            // of 256,001 is blocked and 256,000 passes. Under PROCESS_ALL_MAILS no size blocks.
            if (generalFilterConfig.MailProcessType ==
                GeneralFilterConfiguration.MAILPROCESSTYPE.PROCESS_ONLY_BELOW &&
                pMessage.Size > generalFilterConfig.MailMaxSize)
            {
                filterResult.Result = FILTER_RESPONSE.MAIL_BLOCKED;
                return;
            }

			filterResult.Result = FILTER_RESPONSE.NO_ACTION;
		}

		public override IFilterConfiguration GetFilterConfiguration(int userGroupID)
		{
			return GeneralFilterConfiguration.GetFilterConfiguration(userGroupID);
		}

		/// <summary>
		/// The flag makes repeated calls harmless: base disposal and finalizer suppression run only
		/// on the first call.
		/// </summary>
		public override void Dispose()
		{
			if (!_disposed)
			{
				Dispose(true);
				base.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		private void Dispose(bool disposing)
		{
			_disposed = true;
		}
	}
}
