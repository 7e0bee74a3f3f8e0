using System;

namespace PellaLor.Common.UserDirectory
{
  /// <summary>
  /// AnyFilteringEnabled = FilterEnabled | AntivirusEnabled = 6. Test it with (state &amp;
  /// AnyFilteringEnabled) != 0, since either bit counts.
  /// </summary>
  [Flags]
  public enum UserStateEnum : byte
  {
    FilterDisabled = 0,
    ToolbarEnabled = 1,
    FilterEnabled = 2,
    AntivirusEnabled = 4,
    AnyFilteringEnabled = FilterEnabled | AntivirusEnabled,
    /// <summary>
    /// The name the engine's mail processing gives the spam filtering of a user.
    /// </summary>
    MailFilteringActive = FilterEnabled,
    // the state of a new enterprise user before any filtering flag is set
    Open = FilterDisabled,
    // the names the Enterprise line gives the filtering flags: a user whose mails are filtered
    // (Active) or scanned for viruses (Monitoring) is enabled for filtering
    Active = FilterEnabled,
    Monitoring = AntivirusEnabled,
    // the names the enterprise user directories give the filtering flags
    FilterModuleOn = FilterEnabled,
    AntivirusModuleOn = AntivirusEnabled,
    // the names the web administration's user grids give the flags of the two products: mails of the user are
    // filtered for spam by PellaLor (its sortable column "PellaLor") or scanned by VIRUSfighter (column "VIRUSfighter")
    PellaLorProtected = FilterEnabled,
    VIRUSfighterProtected = AntivirusEnabled,
    // the names the Mail Gateway's users give the state without filtering and the antivirus flag
    Disabled = FilterDisabled,
    AntiVirusEnabled = AntivirusEnabled,
    // the names the SMTP edition's site gives the flags: none set (a usergroup's default before its boxes are
    // ticked), the spam filtering of a mailbox or a usergroup's default (which its licence pages count against the
    // gateway licence, and a mailbox a web service creates has), and its antivirus scanning (counted against the
    // VIRUSfighter licence; a web service's mailbox has it where VIRUSfighter is installed)
    None = FilterDisabled,
    Inactive = FilterDisabled,
    SpamFilter = FilterEnabled,
    SpamFiltering = FilterEnabled,
    SpamfilterActive = FilterEnabled,
    SpamEnabled = FilterEnabled,
    FilteringUser = FilterEnabled,
    Registered = FilterEnabled,
    LicenseEnabled = FilterEnabled,
    User = FilterEnabled,
    VirusFilter = AntivirusEnabled,
    VirusFiltering = AntivirusEnabled,
    VirusfilterActive = AntivirusEnabled,
    AntivirusUser = AntivirusEnabled,
    VFRegistered = AntivirusEnabled,
    LicenseVIRUSfighterEnabled = AntivirusEnabled,
    SendSMTP = AntivirusEnabled,
    // the names the enterprise administration's product key page gives the flags it counts against the spam and the antivirus licences
    Activated = FilterEnabled,
    DeActivated = AntivirusEnabled,
    // the names the enterprise administration's mailbox grid gives the flags of its first two sortable columns (as the common web framework's grid: spam
    // filtering, then antivirus)
    Enabled = FilterEnabled,
    Stealth = AntivirusEnabled,
    // the name the enterprise administration's WebForms product key page gives the flag it counts against the VIRUSfighter licences
    EnabledForVIRUSfighter = AntivirusEnabled,
    // the name the Mail Gateway site's licence helper gives the flag it counts against the gateway licence: the user's
    // mails are analyzed (filtered for spam)
    AnalyzeRequired = FilterEnabled,
    // the names the Mail Gateway's SQL Server provider gives the flags a user gets from the default filtering settings
    EnableSpamFilter = FilterEnabled,
    EnableVirusFilter = AntivirusEnabled,
    // the names the Mail Gateway gives the two filtering flags in its licence management, its hosted licence management
    // and its Active Directory directory
    Filtering = FilterEnabled,
    Filter = FilterEnabled,
    Antivirus = AntivirusEnabled,
    Antiviren = AntivirusEnabled,
    VirusCheck = AntivirusEnabled,
    /// <summary>
    /// The Mail Gateway's upgrade (RunOnce): the user's policy may have new block list entries, so the user must be
    /// authenticated again (<see cref="ReAuthenticate"/>) before the entries apply. New meanings, their own bits.
    /// </summary>
    MayHaveNewBlockListEntries = 8,
    ReAuthenticate = 16,
    /// <summary>
    /// The state the Mail Gateway's hosted trial gives the users of a trial usergroup: a new meaning, its own bit.
    /// </summary>
    TrialException = 32,
    /// <summary>
    /// The Mail Gateway's mail processor (as EnterpriseUserStateEnum) processes a sender's mail by the sender's policy
    /// when the sender's filtering (<see cref="FilterEnabled"/>) or learning from the sender's mail is on: learning is a
    /// new meaning, its own bit.
    /// </summary>
    FilteringEnabled = FilterEnabled,
    LearningEnabled = 64,
    // The name the SMTP edition's hosted trial gives its new usergroups' users: every filter on
    TrialSolution = AnyFilteringEnabled,
    // the names the Exchange edition gives the flags: none set (Unknown, NoProduct), the spam filtering of a mailbox
    // (PellaLorActive, its greylisting and the inbound mails it filters, and, with the antivirus flag, the two flags of a
    // filtered user: Manual and Default), the antivirus scanning (VirusEnabled, its event monitoring, virus cleaning and the
    // outbound flag), the toolbar add-in (enabled, or installed with its blocking), the flags its licences count
    // (LicenseFlags), and the older flag of a mailbox whose antivirus scanning was switched off (which its conversion clears)
    Unknown = FilterDisabled,
    NoProduct = FilterDisabled,
    PellaLorActive = FilterEnabled,
    EnableGreyListingFilter = FilterEnabled,
    Inbound = FilterEnabled,
    Manual = FilterEnabled,
    Default = AntivirusEnabled,
    VirusEnabled = AntivirusEnabled,
    MonitorAntivirusEvents = AntivirusEnabled,
    Cleaning = AntivirusEnabled,
    Outbound = AntivirusEnabled,
    AddInEnabled = ToolbarEnabled,
    AddInBlocked = ToolbarEnabled,
    LicenseFlags = AnyFilteringEnabled,
    AntivirusDisabled = 128,
    // and the users its licences take (a licensed user, one of a trial), whom its rescan service rescans
    Licensed = LicenseEnabled,
    Trial = TrialException,
    // The state the SMTP edition's Active Directory directory gives a user it reads before the stored user or the
    // usergroup sets it: spam filtering
    FilteringOnlyNotified = FilterEnabled,
    // The name the SMTP edition's site gives the flag it counts against the VIRUSfighter licence (TOPServer: the
    // antivirus product's server)
    TOPServerEnabled = AntivirusEnabled,
    // The names the Exchange edition's site gives the flags its licence helper counts against the spam filter's
    // (SEMServer) and the antivirus' (VIRUSfighterServer) licences
    SEMServer = FilterEnabled,
    VIRUSfighterServer = AntivirusEnabled,
    // the name the Exchange edition's SQL Server provider gives the antivirus flag of a user without a stored state
    AVFilteringEnabled = AntivirusEnabled,
    // the names the enterprise administration's WebForms mailbox dialog gives the spam filtering and the antivirus scanning of a user
    SPAMActive = FilterEnabled,
    VIRUSActive = AntivirusEnabled,
    // and the name the Exchange site's WebForms mailboxes page gives the antivirus scanning it sets
    VirusFilterEnabled = AntivirusEnabled,
    // and the name the Exchange site's older diagnostics page gives the spam filtering of a mailbox it sends test spam to
    Mail_Enabled = FilterEnabled
  }

  public enum UserTypeEnum : byte
  {
    Unspecified = 0,       // unspecified user type
    User = 1,              // normal user
    DistributionGroup = 2, // distribution group
    PublicFolder = 3,      // public folder
    SecurityGroup = 4,     // security group
    DeletedUser = 5,       // deleted user
    Contact = 6,           // contact
    MergeOthersToThisUser = 7, // merge others to this user
    UserToBeMerged = 8,    // the user will be merged into
                           // another user
    MergedUser = 9,        // merged user
    DisabledUser = 10,     // disabled user,
    RoomMailbox = 11,

    EquipmentMailbox = 12,

    LinkedMailbox = 13,

    SharedMailbox = 14,

    MonitorUser = 15,      // the account that monitors the mail flow, not a user to report on
    // the names the SMTP edition's site gives a normal mailbox a web service creates, a (security) group, a
    // deleted mailbox (as its web service deletes one), and, when it merges mailboxes, the user the others merge
    // into and the users merged into it
    Trusted = User,
    Group = SecurityGroup,
    Deleted = DeletedUser,
    Hidden = DeletedUser,
    ePrimaryMailbox = MergeOthersToThisUser,
    eMergedMailbox = UserToBeMerged,
    // the names the enterprise database user directory gives the entries of an updated user list:
    // a removed entry, an entry whose SMTP addresses merge into another user, the user the merge
    // results in, and that user once the directory has taken the merge
    Empty = DeletedUser,
    SMTPEmailOnly = UserToBeMerged,
    MergeResult = MergeOthersToThisUser,
    MergeResultConfirmed = MergedUser,

    // every user type: the only entry of the user types of an Active Directory usergroup criteria that takes them all
    All = 0xFF,

    // the names the Active Directory user directory gives the types it reads from an object's classes: no known
    // type, an enabled or disabled user, a universal distribution group, room, equipment and linked resource mailboxes
    None = Unspecified,
    ActiveDirectoryUser = User,
    DisabledActiveDirectoryUser = DisabledUser,
    UniversalDistributionGroup = DistributionGroup,
    Room = RoomMailbox,
    Equipment = EquipmentMailbox,
    UnknownResource = LinkedMailbox,

    // the name the Mail Gateway's SQLite data provider gives the type it holds before a user's row is read
    Administrator = Unspecified,

    // the names the Mail Gateway's site gives a new or imported mailbox (a normal user) and, when it merges
    // mailboxes, the user the others merge into and the users merged into it (as the database user directory takes them)
    Default = User,
    Primary = MergeOthersToThisUser,
    Alias = UserToBeMerged,

    // the names the Mail Gateway gives a normal mailbox (its accept-recipient test, its hosted trial, its Active
    // Directory directory), a mail group, and the users of a usergroup that its data checker removes
    Normal = User,
    NormalUser = User,
    MailGroup = DistributionGroup,
    Status = DeletedUser,
    // The names the SMTP edition's user directory gives the steps of a merge and a delete: a user to be deleted (OLDUnknown, and the users of a removed usergroup, BravoRoUser), a user to be merged into another (OLDKnown), the user the others are merged into (OLDKnownDested) and the merged result (LocalDested); a new mailbox of a hosted trial (VarCharge) and an auto-generated mailbox (Admin) are users
    OLDUnknown = DeletedUser,
    BravoRoUser = DeletedUser,
    OLDKnown = UserToBeMerged,
    OLDKnownDested = MergeOthersToThisUser,
    LocalDested = MergedUser,
    VarCharge = User,
    Admin = User,
    // The names the Exchange edition gives the types it reads from the directory and the store: mailboxes (of the
    // directory, of the Exchange 2000/2003 store, mail-enabled users), disabled mailboxes, (dynamic) distribution groups and
    // usergroups, public folders (of the store, the global and the local ones), contacts, shared mailboxes, the operational
    // account of Exchange, no type, and all the domain's users
    NotSpecified = Unspecified,
    LdapActiveDirectoryUser = User,
    ExoleDBMailbox = User,
    UserMailbox = User,
    MailEnabledUser = 16,       // a mail-enabled user of the directory: an account with an outside address and no mailbox
    Exchange = User,
    DisabledUserMailbox = DisabledUser,
    DynamicDistributionGroup = DistributionGroup,
    MailEnabledUsergroup = DistributionGroup,
    Usergroup = SecurityGroup,
    ExoleDBPublicFolder = PublicFolder,
    GlobalPublicFolder = PublicFolder,
    LocalExchangePublicFolder = PublicFolder,
    Public = PublicFolder,
    MailEnabledContact = Contact,
    SharedFolderUser = SharedMailbox,
    ExpOperationalAccount = MonitorUser,
    AllDomainUsers = All,
    // and the accounts its Exchange 2007 web services reach as a delegate: the accounts the product itself works with
    ManagementGroup = MonitorUser,
    ManagementAccount = MonitorUser,
    HistoryAccount = MonitorUser,
    QuarantineAccount = MonitorUser,
    // and the names its Active Directory directory gives an object of no known type and a public folder
    Unknown = Unspecified,
    Publicfolder = PublicFolder,
    // the names the enterprise administration's WebForms mailbox grid gives the types it shows an icon for: a user (of the login), a
    // contact, a user whose mailbox is gone, a directory group, the product's usergroup, a disabled account, shared,
    // resource (equipment) and linked mailboxes
    AuthenticationUser = User,
    MailContact = Contact,
    MailDisabledUser = DeletedUser,
    ExDirectoryGroup = DistributionGroup,
    ExUsergroup = SecurityGroup,
    MailDisabledAdministrator = DisabledUser,
    MailSharedMailbox = SharedMailbox,
    MailResourceMailbox = EquipmentMailbox,
    MailLinkedMailbox = LinkedMailbox,
    // and the containers of the directory its usergroup dialog's type selector shows: an organizational
    // unit and a container (new meanings, their own values)
    OrganizationalUnit = 17,
    Container = 18
  }

  /// <summary>
  /// MaxAvailableType must track the last UserTypeEnum member; adding a type after MonitorUser
  /// (15) requires updating it.
  /// </summary>
  public enum UserTypeInfoEnum
  {
    MinAvailableType = (int)UserTypeEnum.Unspecified, 
    MaxAvailableType = (int)UserTypeEnum.MonitorUser,
  }
}
