using System;

namespace PellaLor.Common.Web
{
    /// <summary>
    /// Values are distinct bits, so levels can be combined with | and tested with &amp;.
    /// </summary>
    [Flags]
    public enum PageAccessListEnum : byte
    {
        Normal = 1,
        Administration = 2,
        SolutionAdministration = 4,

        /// <summary>
        /// The names the SMTP edition's site gives its pages' access lists. Its base page lets every user in unless a
        /// page's list holds <see cref="SolutionAdministrator"/> (the solution administrator alone); each name is joined to
        /// the level its page shows.
        /// </summary>
        /// <remarks>Every page, the login page among them (no access list): <see cref="Normal"/>.</remarks>
        All = Normal,
        IgnoreAccessList = Normal,

        /// <summary>
        /// The about, support, latest news and plug-in page container pages and the list of the site's web services, which
        /// any user logged in may see: <see cref="Normal"/>.
        /// </summary>
        ByLocation = Normal,
        DefaultNPL = Normal,
        WebProtected = Normal,
        UserLevelNoAdmin = Normal,

        /// <summary>
        /// The pages of an administrator, of the whole solution or of their own usergroup (front page, mailboxes, policies,
        /// plug-ins, statistics, logging, performance, update, privacy statement, the hosted usergroup and product key pages;
        /// the mailboxes, policies, plug-ins and statistics pages show the solution administrator more than the others):
        /// <see cref="Administration"/>.
        /// </summary>
        RequireAdministrator = Administration,
        GlobalSettings = Administration,
        SecuredAccess = Administration,
        ModuleLocalAdministration = Administration,
        UsergroupAdministrator = Administration,
        AdministrationPagesList = Administration,
        AdministratorsOnly = Administration,
        AdministrationOnly = Administration,
        UsergroupAdministratorAccess = Administration,
        AdministratorInGroup = Administration,

        /// <summary>
        /// The solution administrator alone (the routing and the advanced installation settings of the gateway); the
        /// administrator of a hosted customer, whom the SMTP edition site's base page lets in where it lets in the solution administrator:
        /// <see cref="SolutionAdministration"/>.
        /// </summary>
        SolutionAdministrator = SolutionAdministration,
        CustomerAdministrator = SolutionAdministration,
        SMTPAdmin = SolutionAdministration,
        PageAccessGlobalAdministrators = SolutionAdministration,

        /// <summary>
        /// The names the Enterprise sites' pages (the enterprise administration's and the Exchange edition's) give their access lists on EnterpriseBasePage, joined by meaning:
        /// the login page and the help pages, the latest news (every user); the product keys, plug-ins, logging, front,
        /// toolbar and mailbox pages (an administrator); the advanced settings and the plug-in page container (a member of
        /// the system administrators' group or the solution administrator).
        /// </summary>
        AccessForAll = Normal,
        General = Normal,
        ResellerAndAllSubResellers = Normal,
        AdministratorOnly = Administration,
        EnterpriseAdministration = Administration,
        SolutionAdmins = Administration,
        SolutionAdmin = Administration,
        SystemAdministratorGroupMemberOrSolutionAdministrator = SolutionAdministration
    }
}
