using System;

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
	/// <summary>
	/// Enumeration describbes used when checking security requests
	/// </summary>
	[Flags]
	public enum SecurityTypeEnum : byte
	{
		/// <summary>
		/// Invalid security type
		/// </summary>
		Unknown = 0x01,

		/// <summary>
		/// Used when non interactive users require access to services
		/// </summary>
		NonInteractiveUser = 0x02,

		/// <summary>
		/// The name the enterprise administration's WebForms mailbox dialog gives <see cref="NonInteractiveUser"/> (its first security
		/// choice: a user who does not log in)
		/// </summary>
		NonInteractive = NonInteractiveUser,

		/// <summary>
		/// Used when access required when logged in under pellalor user context
		/// </summary>
		User = 0x04,
		
		/// <summary>
		/// Used when access required when logged in under pellalor usergroup administrator
		/// context
		/// </summary>
		UsergroupAdministrator = 0x08,
		
		/// <summary>
		/// Used when access required when logged in under pellalor solution administration
		/// context
		/// </summary>
		SolutionAdministration = 0x10,

		/// <summary>
		/// Used for a mailbox whose user does not log in (no administration access)
		/// </summary>
		Anonymous = 0x20,

		/// <summary>
		/// Used for a user that is not allowed to log in to the administration
		/// </summary>
		NonLoginUser = 0x40,

		/// <summary>
		/// The name the common web framework and the administration sites give <see cref="UsergroupAdministrator"/>
		/// (an administrator of their own usergroup): the security type a request handler requires by default
		/// </summary>
		Administrator = UsergroupAdministrator,

		/// <summary>
		/// The name the common web framework's controls give <see cref="SolutionAdministration"/>: the owner of the solution, who may
		/// administer everything
		/// </summary>
		Owner = SolutionAdministration,

		/// <summary>
		/// The name the common web framework's controls give <see cref="UsergroupAdministrator"/>: may administer
		/// </summary>
		Admin = UsergroupAdministrator,

		/// <summary>
		/// The name the common web framework's controls give <see cref="User"/> when the user may only look (not administer): the
		/// narrowest level, their default
		/// </summary>
		Browse = User,

		/// <summary>
		/// The name the common web framework's menu gives <see cref="User"/> (a user logged in without administration rights)
		/// </summary>
		RegularUser = User,

		/// <summary>
		/// What the common web framework's message box and error dialogs require (the web method manager compares it with the user's
		/// security type as a level): any user logged in, <see cref="User"/>
		/// </summary>
		Read = User,

		// the names the Exchange edition gives the administrators of a server's usergroups and the default security
		// type of its directory's users (the one their Active Directory groups give them)
		ServerGroupAdministrator = UsergroupAdministrator,

		Negotiate = User,

		/// <summary>
		/// What the common web framework's upload dialog requires: an administrator, <see cref="UsergroupAdministrator"/>
		/// </summary>
		Write = UsergroupAdministrator,

		/// <summary>
		/// What the common web framework's plug-in configuration dialogs require: an administrator, <see cref="UsergroupAdministrator"/>
		/// (the level every request handler requires by default)
		/// </summary>
		Delete = UsergroupAdministrator,

		/// <summary>
		/// The name the Mail Gateway's SQLite data provider gives the security type it holds before a user's
		/// row is read: <see cref="Unknown"/>
		/// </summary>
		RemoteAuthentication = Unknown,

		/// <summary>
		/// The names the enterprise administration's console gives <see cref="SolutionAdministration"/>: the administrator of the
		/// whole solution, not bound to a usergroup (the "Solution Administrator" login, the global usergroup's
		/// administrator, who may start and stop services and change every usergroup)
		/// </summary>
		SolutionAdministrator = SolutionAdministration,
		UsergroupIndependentAdmin = SolutionAdministration,
		GlobalAdministrator = SolutionAdministration,
		MasterAdministrator = SolutionAdministration,
		EnterpriseAdministrator = SolutionAdministration,
		SuperAdministrator = SolutionAdministration,
		SystemAdministrator = SolutionAdministration,
		Super = SolutionAdministration,
		Root = SolutionAdministration,
		DealerAdmin = SolutionAdministration,

		/// <summary>
		/// What the enterprise administration's usergroup pages and dialogs require: the administrator who configures usergroups,
		/// <see cref="SolutionAdministration"/> (the usergroup web methods admit no other)
		/// </summary>
		ST_UsergroupConfiguration = SolutionAdministration,

		/// <summary>
		/// The names the enterprise administration's console gives <see cref="UsergroupAdministrator"/>: the administrator of
		/// their own usergroup
		/// </summary>
		NormalAdmin = UsergroupAdministrator,
		GroupAdmin = UsergroupAdministrator,
		UsergroupAdministration = UsergroupAdministrator,
		REGULAR_ADMINISTRATOR = UsergroupAdministrator,

		/// <summary>
		/// What the enterprise administration's logging, product key and update pages and dialogs require: an administrator,
		/// <see cref="UsergroupAdministrator"/>
		/// </summary>
		AdministratorIDBasedManageLogging_MC = UsergroupAdministrator,
		AdministratorIDBasedManageSettings_MC = UsergroupAdministrator,

		/// <summary>
		/// What the enterprise administration's policy dialogs require to change a policy: an administrator, <see cref="UsergroupAdministrator"/>
		/// (as <see cref="Write"/>)
		/// </summary>
		Modify = UsergroupAdministrator,

		/// <summary>
		/// What the enterprise administration's policy range dialog requires to be looked at: any user logged in, <see cref="User"/> (as
		/// <see cref="Read"/>)
		/// </summary>
		View = User,

		/// <summary>
		/// The names the enterprise administration's configure-mailbox dialog gives the security types it offers a mailbox beside
		/// <see cref="Anonymous"/> (as the older dialog did): <see cref="User"/>, <see cref="UsergroupAdministrator"/>
		/// and <see cref="SolutionAdministration"/>
		/// </summary>
		PellaLor = User,
		Active_Directory = UsergroupAdministrator,
		Exchange = SolutionAdministration,

		/// <summary>
		/// The names the SMTP edition's site gives <see cref="SolutionAdministration"/> (beside the fourth level of
		/// its mailbox dialog, <see cref="SolutionAdmin"/>, as the Mail Gateway names it): the solution administrator, whom a web service
		/// may not create (<see cref="DatabaseAdministrator"/>); the ticket of the one-click and the debug login of the
		/// "Solution Administrator" (<see cref="NonDomain"/>, <see cref="Secure"/>); the administrator of a hosted customer,
		/// whom its base page lets in where it lets in the solution administrator (<see cref="CustomerAdministrator"/>)
		/// </summary>
		DatabaseAdministrator = SolutionAdministration,
		NonDomain = SolutionAdministration,
		Secure = SolutionAdministration,
		CustomerAdministrator = SolutionAdministration,

		/// <summary>
		/// What the SMTP site's mailbox dialog shows as a non-interactive user: <see cref="NonInteractiveUser"/>
		/// </summary>
		OperatingSystem = NonInteractiveUser,

		/// <summary>
		/// What the SMTP edition's site gives a user whose security type is not known (no login data, nothing stored, an imported mailbox):
		/// <see cref="Unknown"/>, which the login refuses
		/// </summary>
		NotDefined = Unknown,
		None = Unknown,

		/// <summary>
		/// An operator: limited to their own usergroup like its administrator, yet a security type of its own
		/// (the enterprise administration's usergroup web methods name both)
		/// </summary>
		Operator = 0x80,

		/// <summary>
		/// The names of the enterprise administration's mailbox listing, which keeps them apart from <see cref="NormalAdmin"/>: a normal user
		/// (<see cref="User"/>), the usergroup's operator (<see cref="Operator"/>) and a remotely authenticated user
		/// (<see cref="RemoteAuthentication"/>)
		/// </summary>
		Normal = User,
		UsergroupAdmin = Operator,
		Remote = RemoteAuthentication,

		/// <summary>
		/// The names the Mail Gateway's site gives <see cref="SolutionAdministration"/>: the administrator of the
		/// gateway and its connectors (the connector notifications go to the solution administrator alone; the connector
		/// web methods let only this type create, edit and check any connector, and admit no lower level)
		/// </summary>
		MailGateway = SolutionAdministration,
		DomainAdmin = SolutionAdministration,

		/// <summary>
		/// The name the Mail Gateway site's mailbox import and merge give <see cref="UsergroupAdministrator"/>: the administrator of their
		/// own usergroup, kept apart from <see cref="GlobalAdministrator"/>
		/// </summary>
		LocalAdministrator = UsergroupAdministrator,

		/// <summary>
		/// What the Mail Gateway site's connector and certificate dialogs require: any user logged in, <see cref="User"/> (as
		/// <see cref="Read"/>)
		/// </summary>
		Any = User,

		/// <summary>
		/// What the POP3 connector's mailbox dialog requires: the administrator who may change a plug-in
		/// service's settings, <see cref="UsergroupAdministrator"/> (as the plug-in dialogs' <see cref="Delete"/>)
		/// </summary>
		ServiceManager = UsergroupAdministrator,

		/// <summary>
		/// The name the POP3 connector's administration gives the administrator of a usergroup's mailboxes,
		/// <see cref="UsergroupAdministrator"/>
		/// </summary>
		MailAdmin = UsergroupAdministrator,

		/// <summary>
		/// What the Mail Gateway site's forgot and reset password dialogs name, which need no login: the security type before a logon,
		/// <see cref="Unknown"/>
		/// </summary>
		Logon = Unknown,

		/// <summary>
		/// The names the Mail Gateway's Active Directory directory gives the levels it hands out by group membership:
		/// a mailbox that does not log in (<see cref="Anonymous"/>), the default of a directory user who logs in to their
		/// own settings (<see cref="User"/>) and the administrator of the solution (<see cref="SolutionAdministration"/>)
		/// </summary>
		Basic = Anonymous,
		Advanced = User,
		SolutionAdmin = SolutionAdministration,

		/// <summary>
		/// The names the Mail Gateway gives a mailbox its accept-recipient test creates (a normal user, as the Mail Gateway site's
		/// new mailbox) and the administrator its hosted trial creates for the trial usergroup
		/// </summary>
		SMTPPOP3 = User,
		SecondaryPlugin = UsergroupAdministrator,
		// The names of the SMTP edition: a plug-in service of the whole solution (Global), the administrator of a hosted trial's usergroup (WebAdmin), an auto-generated mailbox with a random password that no one signs in with (DynamicPasswords)
		Global = SolutionAdministration,
		WebAdmin = UsergroupAdministrator,
		DynamicPasswords = NonInteractiveUser,
		// and the level its Active Directory directory starts a user it reads at, as the Mail Gateway's directory starts at Basic
		ActiveDirectoryAccount = Basic,
		// the names the Exchange edition's site gives the administrator who reads the server's Exchange versions
		// (System) and who installs the web client toolbar on the Exchange server (AdministrativeGroup)
		System = SolutionAdministration,
		AdministrativeGroup = SolutionAdministration,
		// the names the enterprise administration's older plug-in screens give the administrator who starts and stops the plug-in services, and the
		// security type of a user's own account (the default of the advanced policy actions' repeater)
		GlobalAdmin = SolutionAdministration,
		UserAccount = User
	}
}
