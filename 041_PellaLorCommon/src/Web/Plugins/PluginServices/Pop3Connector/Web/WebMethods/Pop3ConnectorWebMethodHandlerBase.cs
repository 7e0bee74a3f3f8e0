/*
 * Dispatches the POP3 connector's admin web methods: listing mailboxes, reading, saving and
 * deleting one mailbox's settings, and forcing retrieval for one or all mailboxes. Every call
 * reaches the plugin service by method name through PluginServiceMethodInvocation. Changes fetch
 * the whole user list, edit the typed rows and send the whole list back with SetUserList. Derived
 * types decide who may administer, who is a solution administrator, and how a recipient ID
 * resolves to a user. Callers who are not solution administrators may touch only rows in their own
 * usergroup, and saving is refused from the global usergroup.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods.JSON;
using PellaLor.Common.Web.WebMethods.Security;
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods
{
    public abstract class Pop3ConnectorWebMethodHandlerBase<TREQUESTCONTEXT, TADMININTERACTION> : PluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
        where TREQUESTCONTEXT : RequestHandlerContext
        where TADMININTERACTION : IAdminInteraction
    {
        ///<summary>
        ///Private Constants
        ///</summary>
        private const string METHOD_GET_USERLIST = "getuserlist";
        private const string METHOD_FORCE_REFRESH = "forcerefresh";
        private const string METHOD_USERDETAILS = "userdetails";
        private const string METHOD_FORCE_RETRIEVEALL = "forceretrieveall";
        ///<summary>
        ///Protected Constructors
        ///</summary>
        protected Pop3ConnectorWebMethodHandlerBase()
            : base(new Guid("{55B64F00-6020-4180-8598-835922DF4F21}"))
        {
        }
        ///<summary>
        ///Public Properties - For Supported WebMethod Names
        ///</summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                // A new array is built on every read, so callers may change it without affecting
                // the handler.
                return new string[] { METHOD_GET_USERLIST, METHOD_FORCE_REFRESH, METHOD_USERDETAILS, METHOD_FORCE_RETRIEVEALL };
            }
        }
        ///<summary>
        ///Abstract Methods - Must Be Overridden By Derived Types
        ///</summary>
        protected abstract bool AdministrationAllowed(TREQUESTCONTEXT handlerContext);
        /// <summary>
        /// Grants more than AdministrationAllowed: it lifts the usergroup restriction on
        /// single-mailbox operations and is the only check that permits retrieving all mailboxes.
        /// </summary>
        protected abstract bool IsSolutionAdministrator(TREQUESTCONTEXT handlerContext);
        ///<summary>
        ///Other Protected Methods
        ///</summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
        {
            // The method name is taken from the 33rd character of ContextName onward, and
            // Substring throws ArgumentOutOfRangeException if the name is shorter than 32
            // characters. Unknown names return Not_Found.
            switch (handlerContext.ContextName.Substring(32))
            {
                // Listing needs no administration right; AdministrationAllowed only sets the
                // CanEdit flag in the result.
                case METHOD_GET_USERLIST:
                    return GetUserList(handlerContext);
                case METHOD_FORCE_REFRESH:
                    // A refused refresh reports Forbidden, while refused details and retrieve-all
                    // calls report Unauthorized.
                    if (AdministrationAllowed(handlerContext))
                    {
                        return ForceRefresh(handlerContext);
                    }
                    throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden);
                case METHOD_USERDETAILS:
                    if (AdministrationAllowed(handlerContext))
                    {
                        // One route serves all three operations on a single mailbox, chosen by
                        // HTTP verb; any other verb is Method_Not_Allowed.
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.GET: return GetUserDetails(handlerContext);
                            case HttpVerbEnum.POST: return SetUserDetails(handlerContext);
                            case HttpVerbEnum.DELETE:
                                return DeleteUserDetails(handlerContext);
                            default: throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed);
                        }
                    }
                    throw new JSONException("Access denied", HttpErrorCodeEnum.Unauthorized);
                case METHOD_FORCE_RETRIEVEALL:
                    if (IsSolutionAdministrator(handlerContext))
                    {
                        return ForceRetrieveAll(handlerContext);
                    }
                    throw new JSONException("Access denied", HttpErrorCodeEnum.Unauthorized);
                default:
                    return HttpErrorCodeEnum.Not_Found;
            }
        }
        private HttpErrorCodeEnum DeleteUserDetails(TREQUESTCONTEXT handlerContext)
        {
            // The default Guid.Empty is treated as no ID and rejected as Not_Acceptable.
            Guid uniqueID = handlerContext.GetRequestValue("uniqueID", Guid.Empty);
            if (uniqueID != Guid.Empty)
            {
                UserList userList = PluginServiceMethodInvocation("GetUserList", true) as UserList;
                if (userList != null)
                {
                    // Finds the row by comparing the ID as text, since the filter expression
                    // converts the uniqueID column to a string.
                    UserList.UserRow[] users = userList.User.Select("Convert(uniqueID,'System.String')='" + uniqueID.ToString() + "'") as UserList.UserRow[];
                    if (users.Length > 0)
                    {
                        UserList.UserRow user = users[0];
                        // Solution administrators may delete any row; other callers only rows of
                        // their own usergroup.
                        if (!IsSolutionAdministrator(handlerContext) &&
                            handlerContext.UsergroupID != user.usergroupID)
                        {
                            throw new JSONException("Not allowed", HttpErrorCodeEnum.Unauthorized);
                        }
                        // Delete marks the row and AcceptChanges then drops it, so the list sent
                        // back no longer contains it.
                        userList.User.BeginInit();
                        user.Delete();
                        userList.User.EndInit();
                        userList.User.AcceptChanges();
                        PluginServiceMethodInvocation("SetUserList", false, userList);
                    }
                    // An ID that matches no row still returns No_Content, so deleting the same
                    // mailbox twice succeeds.
                    return HttpErrorCodeEnum.No_Content;
                }
                throw new JSONException("Failed to retrieve user list", HttpErrorCodeEnum.Not_Acceptable);
            }
            throw new JSONException("Failed to validate request parameters", HttpErrorCodeEnum.Not_Acceptable);
        }
        private HttpErrorCodeEnum ForceRefresh(TREQUESTCONTEXT handlerContext)
        {
            Guid uniqueID = handlerContext.GetRequestValue("uniqueID", Guid.Empty);
            if (uniqueID != Guid.Empty)
            {
                // No row lookup or usergroup check is made here; the ID goes straight to the
                // service.
                PluginServiceMethodInvocation("ForceRetrieve", false, uniqueID);
                return HttpErrorCodeEnum.No_Content;
            }
            throw new JSONException("Failed to validate request parameters", HttpErrorCodeEnum.Not_Acceptable);
        }
        private HttpErrorCodeEnum ForceRetrieveAll(TREQUESTCONTEXT handlerContext)
        {
            PluginServiceMethodInvocation("ForceRetrieveAll", false);
            return HttpErrorCodeEnum.No_Content;
        }
        private HttpErrorCodeEnum GetUserDetails(TREQUESTCONTEXT handlerContext)
        {
            Guid uniqueID = handlerContext.GetRequestValue("uniqueID", Guid.Empty);
            if (uniqueID != Guid.Empty)
            {
                UserList userList = PluginServiceMethodInvocation("GetUserList", true) as UserList;
                if (userList != null)
                {
                    UserList.UserRow[] users = userList.User.Select("Convert(uniqueID,'System.String')='" + uniqueID.ToString() + "'") as UserList.UserRow[];
                    if (users.Length > 0)
                    {
                        UserList.UserRow user = users[0];
                        if (!IsSolutionAdministrator(handlerContext) &&
                            handlerContext.UsergroupID != user.usergroupID)
                        {
                            throw new JSONException("Not allowed", HttpErrorCodeEnum.Unauthorized);
                        }
                        // A row with no recipient is refused, since the details output needs the
                        // recipient's username.
                        if (user.recipientID != Guid.Empty)
                        {
                            // GetRecipientMailbox comes from the derived type; only the returned
                            // user's Username is used.
                            IPluginUser recipientUser = GetRecipientMailbox(user.recipientID);
                            return JSONHelper.OutputJSON(handlerContext, new Pop3MailboxDetailsData(user, recipientUser));
                        }
                        throw new JSONException("Failed to retrieve recipient user", HttpErrorCodeEnum.Not_Acceptable);
                    }
                    throw new JSONException("Failed to retrieve POP3 mailbox details", HttpErrorCodeEnum.Not_Acceptable);
                }
                throw new JSONException("Failed to retrieve user list", HttpErrorCodeEnum.Not_Acceptable);
            }
            throw new JSONException("Failed to validate request parameters", HttpErrorCodeEnum.Not_Acceptable);
        }
        private HttpErrorCodeEnum GetUserList(TREQUESTCONTEXT handlerContext)
        {
            // Sort and paging come from the request, the rows are filtered by the caller's
            // usergroup, and CanEdit carries the result of AdministrationAllowed.
            Pop3MailboxGridDataRequest request = DataGridDataRequest.Create<Pop3MailboxGridDataRequest>(handlerContext);
            UserList userList = PluginServiceMethodInvocation("GetUserList", true) as UserList;
            if (userList != null)
            {
                //Retrieve POP3 mailbox list and wrap in pager container type ready for serialisation
                Pop3MailboxGridPayload payload = Pop3MailboxGridPayload.Create(request,
                                                                              AdministrationAllowed(handlerContext),
                                                                              userList,
                                                                              handlerContext.UsergroupID);
                return JSONHelper.OutputJSON(handlerContext, payload);
            }
            throw new JSONException("Failed to retrieve data", HttpErrorCodeEnum.Internal_Server_Error);
        }
        private HttpErrorCodeEnum SetUserDetails(TREQUESTCONTEXT handlerContext)
        {
            Pop3MailboxDetailsData jsonMailbox = JSONHelper.FromJSON<Pop3MailboxDetailsData>(handlerContext);
            // Saving needs parsed JSON that passes Validate and a caller outside the global
            // usergroup, since every saved row is tagged with the caller's usergroup.
            if (jsonMailbox != null && jsonMailbox.Validate() && handlerContext.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                UserList userList = PluginServiceMethodInvocation("GetUserList", true) as UserList;
                if (userList != null)
                {
                    // An empty UniqueID means a new mailbox. A UniqueID that matches no row is
                    // also added, but under a fresh Guid rather than the one sent.
                    bool addingNewUser = jsonMailbox.UniqueID == Guid.Empty;
                    if (!addingNewUser)
                    {
                        UserList.UserRow[] userRows = userList.User.Select("Convert(uniqueID,'System.String')='" + jsonMailbox.UniqueID.ToString() + "'") as UserList.UserRow[];
                        addingNewUser = userRows.Length == 0;
                        if (!addingNewUser)
                        {
                            if (!IsSolutionAdministrator(handlerContext) &&
                                handlerContext.UsergroupID != userRows[0].usergroupID)
                            {
                                throw new JSONException("Not allowed", HttpErrorCodeEnum.Unauthorized);
                            }
                            // Updating overwrites every field, moves the row into the caller's
                            // usergroup, fixes the interval at 10 and resets lastRetrieval to now.
                            userList.BeginInit();
                            UserList.UserRow user = userRows[0];
                            user.server = jsonMailbox.Server;
                            user.port = jsonMailbox.Port;
                            user.username = jsonMailbox.Username;
                            // This is the value already decrypted during deserialization, so it is
                            // stored in plain form.
                            user.password = jsonMailbox.Password;
                            user.useTLS = jsonMailbox.UseTLS;
                            user.interval = 10;
                            user.usergroupID = handlerContext.UsergroupID;
                            user.enabled = jsonMailbox.Enabled;
                            user.recipientID = jsonMailbox.RecipientID;
                            user.deleteMessagesEnabled = jsonMailbox.DeleteMessagesEnabled;
                            user.deleteMessagesDays = jsonMailbox.DeleteMessagesDays;
                            user.lastRetrieval = DateTime.Now;
                            userList.EndInit();
                            userList.AcceptChanges();
                        }
                    }
                    if (addingNewUser)
                    {
                        if (handlerContext.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                        {
                            throw new JSONException("Invalid usergroupID", HttpErrorCodeEnum.Not_Acceptable);
                        }
                        userList.BeginInit();
                        // A new row gets a fresh Guid, interval 10 and lastRetrieval set to now,
                        // the same as an updated row.
                        userList.User.AddUserRow(Guid.NewGuid(), jsonMailbox.Server, jsonMailbox.Port, jsonMailbox.Username, jsonMailbox.Password, jsonMailbox.UseTLS, jsonMailbox.Enabled, 10, DateTime.Now, jsonMailbox.DeleteMessagesEnabled, jsonMailbox.DeleteMessagesDays, jsonMailbox.RecipientID, handlerContext.UsergroupID);
                        userList.EndInit();
                        userList.AcceptChanges();
                    }
                    // The whole list, not only the changed row, is sent back to the service,
                    // replacing what it held.
                    PluginServiceMethodInvocation("SetUserList", false, userList);
                    return HttpErrorCodeEnum.No_Content;
                }
                throw new JSONException("Failed to retrieve user list", HttpErrorCodeEnum.Not_Acceptable);
            }
            throw new JSONException("Failed to validate request parameters", HttpErrorCodeEnum.Not_Acceptable);
        }
        ///<summary>
        ///Protected Methods - Must Be Overridden By Derived Types
        ///</summary>
        protected abstract IPluginUser GetRecipientMailbox(Guid uniqueUserID);
    }
}
