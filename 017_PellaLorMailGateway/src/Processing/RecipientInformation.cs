/*
 * Sorts the recipients of one inbound transaction into four lists: known filtering-enabled users,
 * unknown inbound, unknown internal and unknown outbound. The mail direction comes from whether
 * the sender arrived over a backend route and whether usergroups match. Each list entry can own
 * one mail object, and disposing the entry releases it. GetMail hands each entry its own clone, or
 * a shared reference when it is the only entry in its group. The GetUnknown…AddressList methods
 * group the unknown entries by mail instance for delivery. Dispose releases every mail held across
 * all lists.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.UserDirectory;
using PellaLor.MailGateway.Net.Mail;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;

namespace PellaLor.MailGateway.Processing
{
	internal sealed class RecipientInformation : IDisposable
	{
		#region Classes

		/// <summary>
		/// Base for one recipient entry. It fixes the direction at construction and owns at most
		/// one mail reference through Mail.
		/// </summary>
		internal abstract class ProcessingTransactionBase<T> : IComparer<T>, IComparable<T>, IDisposable
		{
			#region Constructors

			/// <summary>
			/// Keeps subclasses from skipping the direction, since only the protected constructor
			/// is reachable.
			/// </summary>
			private ProcessingTransactionBase() { }
			protected ProcessingTransactionBase(MailDirectionEnum mailDirection)
			{
				MailDirection = mailDirection;
				_mail = null;
			}

			~ProcessingTransactionBase()
			{
				Dispose(false);
			}

			#endregion

			#region Methods

			public abstract int Compare(T x, T y);

			public abstract int CompareTo(T other);

			internal abstract bool HasEmailAddress(string emailAddress);

			#region IDisposable Members

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			#endregion

			/// <summary>
			/// Clearing _mail after disposing it makes a second Dispose call, or the finalizer
			/// after one, do nothing.
			/// </summary>
			private void Dispose(bool disposing)
			{
				if (_mail != null) {
					_mail.Dispose();
					_mail = null;
				}
			}

			#endregion

			#region Properties

			internal readonly MailDirectionEnum MailDirection;

			internal IInboundMail Mail
			{
				get { return _mail; }
				// The setter disposes the previous mail before storing the new one. Assigning the
				// instance already held would dispose it and then keep it, which is why GetMail
				// compares before assigning.
				set
				{
					if (_mail != null) {
						_mail.Dispose();
					}

					_mail = value;
				}
			}

			#endregion

			#region Variables

			private IInboundMail _mail;

			#endregion
		}

		/// <summary>
		/// One entry per directory user. Aliases that resolve to the same user are collected in it
		/// instead of creating new entries.
		/// </summary>
		internal sealed class ProcessingTransactionKnownUser : ProcessingTransactionBase<ProcessingTransactionKnownUser>
		{
			#region Constructors

			internal ProcessingTransactionKnownUser(
						IMailGatewayUser user, string mailToRaw, string mailTo, MailDirectionEnum mailDirection) :
				base(mailDirection)
			{
				User = user;
				// MailToRaw and MailTo are kept parallel, so index i in both lists is the same
				// recipient, as written and as normalized.
				MailToRaw = new List<string>(2);
				MailToRaw.Add(mailToRaw);
				MailTo = new List<string>(2);
				MailTo.Add(mailTo);
			}

			#endregion

			#region Methods

			internal void AddMailTo(string mailToRaw, string mailTo)
			{
				for (int index = 0, length = MailTo.Count; index != length; index++) {
					if (Functions.StringCompareIgnoreCase(MailTo[index], mailTo)) {
						return;
					}
				}
				MailToRaw.Add(mailToRaw);
				MailTo.Add(mailTo);
			}

			public override bool Equals(Object obj)
			{
				return User.Equals(obj);
			}

			public override int GetHashCode()
			{
				return User.GetHashCode();
			}

			public override string ToString()
			{
				return User.ToString();
			}

			internal override bool HasEmailAddress(string emailAddress)
			{
				return HasEmailAddress(emailAddress, MailTo);
			}

			private static bool HasEmailAddress(string emailAddress, List<string> list)
			{
				for (int index = 0, length = list.Count; index != length; index++) {
					if (Functions.StringCompareIgnoreCase(list[index], emailAddress)) {
						return true;
					}
				}
				return false;
			}

			public override int Compare(ProcessingTransactionKnownUser x, ProcessingTransactionKnownUser y)
			{
				return x.CompareTo(y);
			}

			/// <summary>
			/// Orders by direction first and policy GUID second. Sorting KnownUsers therefore puts
			/// entries with the same direction and policy next to each other.
			/// </summary>
			public override int CompareTo(ProcessingTransactionKnownUser other)
			{
				int result = MailDirection.CompareTo(other.MailDirection);
				if (result == 0) {
					result = User.PolicyGUID.CompareTo(other.User.PolicyGUID);
				}
				return result;
			}

			#endregion

			#region Variables

			internal readonly IMailGatewayUser User;
			internal readonly List<string> MailToRaw;
			internal readonly List<string> MailTo;

			#endregion
		}

		/// <summary>
		/// One entry per address that has no active directory user, or per outbound copy of any
		/// address.
		/// </summary>
		internal sealed class ProcessingTransactionUnknownUser : ProcessingTransactionBase<ProcessingTransactionUnknownUser>
		{
			#region Constructors

			/// <summary>
			/// The parameters here are normalized first and raw second, the reverse of the
			/// known-user constructor. Callers pass (theMailTo, mailTo).
			/// </summary>
			internal ProcessingTransactionUnknownUser(
						string mailTo, string mailToRaw, MailDirectionEnum mailDirection) :
				base(mailDirection)
			{
				MailTo = mailTo;
				MailToRaw = mailToRaw;
			}

			#endregion

			#region Methods

			public override string ToString()
			{
				return MailTo;
			}

			internal override bool HasEmailAddress(string emailAddress)
			{
				return Functions.StringCompareIgnoreCase(MailTo, emailAddress);
			}

			public override int Compare(ProcessingTransactionUnknownUser x, ProcessingTransactionUnknownUser y)
			{
				return x.CompareTo(y);
			}

			public override int CompareTo(ProcessingTransactionUnknownUser other)
			{
				return string.Compare(MailTo, other.MailTo, StringComparison.OrdinalIgnoreCase);
			}

			#endregion

			#region Variables

			internal readonly string MailTo;
			internal readonly string MailToRaw;

			#endregion
		}
		#endregion

		#region Constructors

		~RecipientInformation()
		{
			Dispose(false);
		}

		/// <summary>
		/// Builds the four lists in one pass over transaction.Recipients, then replaces any list
		/// never created with a shared empty one.
		/// </summary>
		internal RecipientInformation(
						InboundTransactionData transaction,
						IMailGatewayUserDirectory<IMailGatewayUser> userDirectory,
						IDomainDirectory domainDirectory,
						IUsergroupDirectory usergroupDirectory,
						bool catchAllResendToOriginalSender,
						bool processingAllowed)
		{
			int paircount = transaction.Recipients.Count;
			KnownUsers = null;
			UnknownInboundUsers = null;
			UnknownInternalUsers = null;
			UnknownOutboundUsers = null;
			PolicyActionPostProcessingEmailManipulationManager = null;
			string theMailFrom = MailStrategy.ConvertToEmailAddress(transaction.MailFrom);
			MailStrategy.EmailAddressData mailfromParts = MailStrategy.SplitEmailAddress(theMailFrom);

			// A route survives only when the transaction came from a backend server and the sender
			// is a directory user. So SenderUser is non-null exactly when route is non-null, and
			// later SenderUser accesses rely on that.
			RoutingEntry route = RoutingManager.Current.GetRouteIfFromBackendServer(transaction);
			if (route != null) {
				SenderUser = userDirectory.GetUserFromSMTPAddress(theMailFrom);
				if (SenderUser == null) {
					route = null;
				}
			}
			else {
				SenderUser = null;
			}
			for (int index = 0; index != paircount; index++) {
				string mailTo = transaction.Recipients[index];
				string theMailTo = MailStrategy.ConvertToEmailAddress(mailTo);
				MailStrategy.EmailAddressData mailtoParts = MailStrategy.SplitEmailAddress(theMailTo);
				IMailGatewayUser user = userDirectory.GetUserFromSMTPAddress(theMailTo);
				// With no route every recipient starts as Inbound. Only the route branch below can
				// change that.
				MailDirectionEnum mailDirection = route == null ? MailDirectionEnum.Inbound : MailDirectionEnum.Outbound;
				// unknown user or catchallmailenabled?
				IDomain domain = domainDirectory.GetDomain(mailtoParts.Domain);
				if (domain != null) {

					// check for catch all mailbox
					if (user == null && domain.CatchAllMailboxID != Guid.Empty) {
						user = userDirectory.GetUserFromUniqueID(domain.CatchAllMailboxID);
						if (user != null && !catchAllResendToOriginalSender) {
							mailTo = user.PrimarySMTPAddress;
						}
					}
					// Internal is chosen only when sender and recipient share a usergroup and the
					// route supports the internal direction. Otherwise the direction is Inbound.
					if (route != null) {
						if (user != null) {
							Guid usergroupID = SenderUser.UsergroupID;
							mailDirection = (usergroupID.Equals(user.UsergroupID) && route.InternalMailDirectionSupported
													? MailDirectionEnum.Internal 
													: MailDirectionEnum.Inbound);
						}
						else if (domain.DomainName == "*") { // catch all domain (all domains)
							if (Functions.StringCompareIgnoreCase(mailtoParts.Domain, mailfromParts.Domain))
							{
								// internal mail
								Guid usergroupID = SenderUser.UsergroupID;
								mailDirection = (usergroupID.Equals(domain.UsergroupID) && route.InternalMailDirectionSupported
									? MailDirectionEnum.Internal
									: MailDirectionEnum.Inbound);
							}
							else
							{
								// When the sender and recipient domains differ, the directory
								// decides, but Internal is downgraded if the route cannot carry
								// it.
								mailDirection = userDirectory.GetMailDirectionForOutboundEmail(SenderUser.UsergroupID, mailtoParts.Domain);

								if (mailDirection == MailDirectionEnum.Internal && !route.InternalMailDirectionSupported)
								{
									// Catch all domain is set up to an unknown catch all email address  -->  inbound
									mailDirection = MailDirectionEnum.Inbound;
								}
							}
						}
						else {
							// both internal and outbound support exists
							Guid usergroupID = SenderUser.UsergroupID;
							mailDirection = usergroupID.Equals(domain.UsergroupID) && route.InternalMailDirectionSupported
												? MailDirectionEnum.Internal
												: MailDirectionEnum.Inbound;
						}
					}
				}

				// Under a route every non-internal recipient also gets an Outbound entry. An
				// Inbound recipient can therefore appear here and in KnownUsers or
				// UnknownInboundUsers too, which GetUnknownOutboundUserAddressList filters out.
				if ((route != null) && (mailDirection != MailDirectionEnum.Internal)) {	// outbound user
					ProcessingTransactionUnknownUser u = new ProcessingTransactionUnknownUser(
						theMailTo, mailTo, MailDirectionEnum.Outbound);
					if (UnknownOutboundUsers == null) {
						UnknownOutboundUsers = new List<ProcessingTransactionUnknownUser>(paircount);
					}
					UnknownOutboundUsers.Add(u);
				}

				// Only users with a filtering flag set in UserState count as known. When
				// processingAllowed is false, every recipient falls to the unknown lists.
				if (processingAllowed && user != null && ((ActiveUserState & user.UserState) != 0)) {	// known user
					bool isOldUser = false;
					if (KnownUsers == null) {
						KnownUsers = new List<ProcessingTransactionKnownUser>(paircount);
					}
					else
						for (int index2 = 0, length = KnownUsers.Count; index2 != length; index2++) {
							ProcessingTransactionKnownUser oldUser = KnownUsers[index2];
							if (oldUser.User.Equals(user)) {
								oldUser.AddMailTo(mailTo, theMailTo);
								isOldUser = true;
								break;
							}
						}
					if (isOldUser == false) {
						ProcessingTransactionKnownUser u = new ProcessingTransactionKnownUser(
							user, mailTo, theMailTo, mailDirection);
						KnownUsers.Add(u);
					}
				}
				else if (mailDirection != MailDirectionEnum.Outbound) {	// unknown user
					ProcessingTransactionUnknownUser u = new ProcessingTransactionUnknownUser(
						theMailTo, mailTo, mailDirection);
					// Outbound never reaches this switch because of the condition above. Any other
					// direction value falls to default and is not recorded.
					switch (mailDirection) {
						case MailDirectionEnum.Inbound:
							if (UnknownInboundUsers == null) {
								UnknownInboundUsers = new List<ProcessingTransactionUnknownUser>(paircount);
							}
							UnknownInboundUsers.Add(u);
							break;
						case MailDirectionEnum.Internal:
							if (UnknownInternalUsers == null) {
								UnknownInternalUsers = new List<ProcessingTransactionUnknownUser>(paircount);
							}
							UnknownInternalUsers.Add(u);
							break;
						default:
							// do nothing
							break;
					}
				}
			}
			// Only KnownUsers is sorted here. The shared empty lists must never be changed, and
			// the callers below return early on empty lists or remove only entries they have
			// found.
			if (KnownUsers != null) {
				KnownUsers.Sort();
			}
			else {
				KnownUsers = EmptyKnownUsersList;
			}
			if (UnknownInboundUsers == null) {
				UnknownInboundUsers = EmptyUnknownUserList;
			}
			if (UnknownInternalUsers == null) {
				UnknownInternalUsers = EmptyUnknownUserList;
			}
			if (UnknownOutboundUsers == null) {
				UnknownOutboundUsers = EmptyUnknownUserList;
			}
			// When there are no outbound entries and no internal known users, the null manager is
			// used and no post-processing manipulation takes place.
			if (UnknownOutboundUsers.Count == 0 &&
					KnownUsers.FindIndex(knownUser => knownUser.MailDirection == MailDirectionEnum.Internal) == -1) {
				PolicyActionPostProcessingEmailManipulationManager = NullPolicyActionPostProcessingEmailManipulationManager.Instance;
			}
			else {
				PolicyActionPostProcessingEmailManipulationManager = new PolicyActionPostProcessingEmailManipulationManager();
			}
			// Mail needs preparing only if some known user or some outbound recipient will receive
			// it.
			ShouldInitializeMail = (KnownUsers.Count != 0 || UnknownOutboundUsers.Count != 0);
		}
		#endregion

		#region Methods
		/// <summary>
		/// An address counts as outbound only when no known, unknown inbound or unknown internal
		/// entry matches it, case-insensitively.
		/// </summary>
		internal bool IsOutboundEmailAddress(string mailTo)
		{
			return (HasEmailAddress(mailTo, KnownUsers) == -1) &&
					(HasEmailAddress(mailTo, UnknownInboundUsers) == -1) &&
					(HasEmailAddress(mailTo, UnknownInternalUsers) == -1);
		}

		/// <summary>
		/// Removes only the first matching entry, from the first list in the order known, inbound,
		/// internal. The outbound list is left untouched.
		/// </summary>
		internal void SkipProcessingOfEmailAddress(string mailTo)
		{
			if (!RemoveProcessingTransactionEntity(mailTo, KnownUsers) &&
					!RemoveProcessingTransactionEntity(mailTo, UnknownInboundUsers)) {
				RemoveProcessingTransactionEntity(mailTo, UnknownInternalUsers);
			}
		}

		private static bool RemoveProcessingTransactionEntity<T>(
				string mailTo, List<T> list) where T : ProcessingTransactionBase<T>
		{
			int index = HasEmailAddress(mailTo, list);
			if (index != -1) {
				list.RemoveAt(index);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the index of the first entry matching mailTo, or -1 when there is none.
		/// </summary>
		private static int HasEmailAddress<T>(string mailTo, List<T> list) where T : ProcessingTransactionBase<T>
		{
			for (int index = 0, length = list.Count; index != length; index++) {
				T user = list[index];
				if (user.HasEmailAddress(mailTo)) {
					return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gives an entry its mail on first request. A group with more than one entry gets a clone,
		/// for example three non-outbound entries give three clones. A single entry shares the
		/// caller's mail through AddReference. For non-outbound entries, SetMail assigns the mail
		/// to the first entry matching mailTo, which may be processingTransaction itself.
		/// </summary>
		internal IInboundMail GetMail<T>(string mailTo, T processingTransaction, IInboundMail mail)
			where T : ProcessingTransactionBase<T>
		{
			if (processingTransaction.Mail == null) {
				bool cloneMail;
				if (processingTransaction.MailDirection == MailDirectionEnum.Outbound) {
					cloneMail = UnknownOutboundUsers.Count != 1;
				}
				else {
					cloneMail = (KnownUsers.Count + UnknownInboundUsers.Count + UnknownInternalUsers.Count) != 1;
				}
				if (cloneMail) {
					mail = mail.Clone() as IInboundMail;
				}
				else {
					mail.AddReference();
				}
				if (processingTransaction.MailDirection != MailDirectionEnum.Outbound) {
					SetMail(mailTo, mail);
				}
				// Skips reassigning when SetMail already stored this instance, because the setter
				// would otherwise dispose it.
				if (processingTransaction.Mail != mail) {
					processingTransaction.Mail = mail;
				}
			}
			return processingTransaction.Mail;
		}

		private void SetMail(string mailTo, IInboundMail mail)
		{
			if (!SetMail(mailTo, mail, KnownUsers) &&
					!SetMail(mailTo, mail, UnknownInboundUsers)) {
				SetMail(mailTo, mail, UnknownInternalUsers);
			}
		}

		/// <summary>
		/// Assigns the mail through the Mail setter, so any mail the entry held before is disposed.
		/// </summary>
		private static bool SetMail<T>(string mailTo, IInboundMail mail, List<T> list)
				where T : ProcessingTransactionBase<T>
		{
			int index = HasEmailAddress(mailTo, list);
			if (index != -1) {
				T entity = list[index];
				entity.Mail = mail;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns one slot per known user, each filled with the same shared empty settings map.
		/// </summary>
		internal MailFilterUserSettingsMap[] GetRecipientsUserSettingsMapList()
		{
			int count = KnownUsers.Count;
			MailFilterUserSettingsMap[] settingsList = new MailFilterUserSettingsMap[count];
			for (int index = 0; index != count; index++) {
				settingsList[index] = PluginHost.EMPTY_MAILFILTERUSERSETTINGSMAP;
			}
			return settingsList;
		}

		/// <summary>
		/// Collects raw addresses of outbound entries whose normalized address is not also handled
		/// as known, inbound or internal.
		/// </summary>
		internal List<string> GetUnknownOutboundUserAddressList()
		{
			int count = UnknownOutboundUsers.Count;
			List<string> list = new List<string>(count);
			for (int index = 0; index != count; index++) {
				ProcessingTransactionUnknownUser owner = UnknownOutboundUsers[index];
				if (IsOutboundEmailAddress(owner.MailTo)) {
					list.Add(owner.MailToRaw);
				}
			}
			return list;
		}

		internal List<Pair<IInboundMail, List<string>>> GetUnknownInboundUserAddressList(IInboundMail mail)
		{
			return GetUnknownUserAddressList(mail, UnknownInboundUsers);
		}

		internal List<Pair<IInboundMail, List<string>>> GetUnknownInternalUserAddressList(IInboundMail mail)
		{
			return GetUnknownUserAddressList(mail, UnknownInternalUsers);
		}

		/// <summary>
		/// Entries without their own mail get the shared mail plus one reference each. Sorting by
		/// mail then brings entries with the same instance together.
		/// </summary>
		private static void SortProcessingTransactionList(
						IInboundMail mail, List<ProcessingTransactionUnknownUser> unknownUsers)
		{
			foreach (ProcessingTransactionUnknownUser owner in unknownUsers) {
				if (owner.Mail == null) {
					owner.Mail = mail;
					mail.AddReference();
				}
			}
			unknownUsers.Sort((ProcessingTransactionUnknownUser u1, ProcessingTransactionUnknownUser u2) =>
				u1.Mail.CompareTo(u2.Mail));
		}

		/// <summary>
		/// Groups raw addresses by mail. Entries A(m1), B(m1) and C(m2) give [(m1, [A, B]), (m2,
		/// [C])]. Matching uses CompareTo == 0 against every existing pair. previousMail is null
		/// only for the first entry, so that search is skipped once.
		/// </summary>
		private static List<Pair<IInboundMail, List<string>>> GetUnknownUserAddressList(
						IInboundMail mail, List<ProcessingTransactionUnknownUser> unknownUsers)
		{
			int count = unknownUsers.Count;
			if (count == 0) {
				return EmptyUnknownSenderList;
			}
			SortProcessingTransactionList(mail, unknownUsers);
			List<Pair<IInboundMail, List<string>>> list = new List<Pair<IInboundMail, List<string>>>();
			IInboundMail previousMail = null;
			for (int index = 0; index != count; index++) {
				ProcessingTransactionUnknownUser owner = unknownUsers[index];
				bool addNew = true;
				if (previousMail != null) {
					for (int index2 = 0, length = list.Count; index2 != length; index2++) {
						if (list[index2].First.CompareTo(owner.Mail) == 0) {
							list[index2].Second.Add(owner.MailToRaw);
							addNew = false;
							break;
						}
					}
				}
				if (addNew) {
					previousMail = owner.Mail;
					List<string> addressList = new List<string>();
					addressList.Add(owner.MailToRaw);
					list.Add(new Pair<IInboundMail, List<string>>(previousMail, addressList));
				}
			}
			return list;
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// Releases each entry's mail in all four lists. The shared empty lists hold no entries, so
		/// nothing shared is disposed.
		/// </summary>
		private void Dispose(bool disposing)
		{
			DisposeProcessingTransactions(KnownUsers);
			DisposeProcessingTransactions(UnknownInboundUsers);
			DisposeProcessingTransactions(UnknownInternalUsers);
			DisposeProcessingTransactions(UnknownOutboundUsers);
		}

		private void DisposeProcessingTransactions<T>(List<T> list)
				where T : ProcessingTransactionBase<T>
		{
			if (list == null) {
				return;
			}
			for (int index = 0, length = list.Count; index != length; index++) {
				T entity = list[index];
				entity.Dispose();
			}
		}

		#region Variables

		private const UserStateEnum ActiveUserState = UserStateEnum.AnyFilteringEnabled;

		/// <summary>
		/// Shared instances stand in for lists that were never filled. They must stay empty.
		/// </summary>
		private static readonly List<ProcessingTransactionKnownUser> EmptyKnownUsersList = new List<ProcessingTransactionKnownUser>(0);
		private static readonly List<ProcessingTransactionUnknownUser> EmptyUnknownUserList = new List<ProcessingTransactionUnknownUser>(0);
		private static readonly List<Pair<IInboundMail, List<string>>> EmptyUnknownSenderList = new List<Pair<IInboundMail, List<string>>>(0);

		internal readonly List<ProcessingTransactionKnownUser> KnownUsers;
		internal readonly List<ProcessingTransactionUnknownUser> UnknownInboundUsers;
		internal readonly List<ProcessingTransactionUnknownUser> UnknownInternalUsers;
		internal readonly List<ProcessingTransactionUnknownUser> UnknownOutboundUsers;
		internal readonly bool ShouldInitializeMail;
		internal readonly IMailGatewayUser SenderUser;
		internal readonly IPolicyActionPostProcessingEmailManipulationManager PolicyActionPostProcessingEmailManipulationManager;
		#endregion
	}
}
