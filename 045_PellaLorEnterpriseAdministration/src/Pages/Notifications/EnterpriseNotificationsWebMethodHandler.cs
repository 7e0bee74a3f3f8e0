/*
 * Handles the JSON web methods for notification entries. "getemailnotifications" returns a sorted,
 * paged list filtered to the caller's usergroup. "emailnotification" creates, updates or deletes
 * an entry depending on the HTTP verb (POST, PUT or DELETE). Each write deserializes a
 * NotificationEntry from the request, checks it with TryCanEdit, reads the whole list from
 * EnterpriseCacheManager, changes it and writes the list back. Update and delete also check the
 * stored entry with the same UniqueID, so posting one's own usergroup ID does not let a group
 * admin touch another group's entry. Failures are thrown as JSONException carrying the HTTP
 * status.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Notifications.JSON;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using System;

namespace PellaLor.Enterprise.Administration.Pages.Notifications
{
    /// <summary>
    /// Enterprise notifications page web method request handler
    /// </summary>
    public sealed class EnterpriseNotificationsWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        /// <summary>
        /// Method name for getting the email notifications
        /// </summary>
        private const string METHOD_NAME_GET_EMAIL_NOTIFICATIONS = "getemailnotifications";

        /// <summary>
        /// Method name for creating an email notification
        /// </summary>
        private const string METHOD_NAME_EMAIL_NOTIFICATION = "emailnotification";
  
        /// <summary>
        /// The address must be non-empty and pass MailStrategy.ValidateEmail. The stored entry gets
        /// a fresh Guid and the trimmed address, so any UniqueID sent by the client is ignored.
        /// Success returns No_Content, and an invalid address throws Not_Acceptable.
        /// </summary>
        private static HttpErrorCodeEnum CreateNotification(EnterpriseWebMethodContext handlerContext)
        {
            NotificationEntry entry = JSONHelper.FromJSON<NotificationEntry>(handlerContext);

            JSONException jsonException;
            if(TryCanEdit(handlerContext, entry, out jsonException))
            {
                // Valid user
                if(!string.IsNullOrEmpty(entry.EmailAddress) && MailStrategy.ValidateEmail(entry.EmailAddress))
                {
                    // Create entry
                    entry = new NotificationEntry(Guid.NewGuid(), entry.EmailAddress.Trim(), entry.Type, entry.UsergroupID);

                    // The full list is read, the entry is appended, and the whole list is written
                    // back in one set.
                    NotificationList list = EnterpriseCacheManager.GetNotificationList(false);
                    list.Add(entry);
                    EnterpriseCacheManager.SetNotificationList(list);

                    return HttpErrorCodeEnum.No_Content;
                }
                throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
            }
            // TryCanEdit returned false, so the exception it produced (refused permission or a
            // null entry) is rethrown.
            throw jsonException;
        }

        /// <summary>
        /// Only UniqueID and UsergroupID of the posted entry matter here: the ID locates the stored
        /// entry, and the usergroup is checked before the lookup. An ID that is not found returns
        /// Not_Found instead of throwing.
        /// </summary>
        private static HttpErrorCodeEnum DeleteNotification(EnterpriseWebMethodContext handlerContext)
        {
            NotificationEntry entry = JSONHelper.FromJSON<NotificationEntry>(handlerContext);
            
            JSONException jsonException;
            if(TryCanEdit(handlerContext, entry, out jsonException))
            {
                // Get notification list
                NotificationList notificationList = EnterpriseCacheManager.GetNotificationList(false);
                // FindIndex yields -1 when no stored entry has this UniqueID.
                int idx = notificationList.FindIndex(n => n.UniqueID == entry.UniqueID);
                if(idx != -1)
                {
                    // The stored entry must belong to a usergroup the user may change
                    if(!TryCanEdit(handlerContext, notificationList[idx], out jsonException))
                        throw jsonException;

                    // Removal and write-back happen only after both permission checks have passed.
                    notificationList.RemoveAt(idx);
                    EnterpriseCacheManager.SetNotificationList(notificationList);

                    return HttpErrorCodeEnum.No_Content;
                }
                return HttpErrorCodeEnum.Not_Found;
            }
            throw jsonException;
        }

        /// <summary>
        /// This read path does not call TryCanEdit. It filters by the context's UsergroupID and
        /// passes UsergroupAdministrationAllowed as the CanEdit flag, which the payload serializes
        /// for the client. Sorting and paging follow the datagrid request.
        /// </summary>
        private static HttpErrorCodeEnum GetNotificationList(EnterpriseWebMethodContext handlerContext)
        {
            DataGridDataRequest ddr = DataGridDataRequest.Create<DataGridDataRequest>(handlerContext);
            
            // Get and filter the data
            NotificationList filteredList = EnterpriseCacheManager.GetNotificationList(true).GetNotificationListPerUsergroup(handlerContext.UsergroupID);
            
            // Output the json
            bool canEdit = handlerContext.UsergroupAdministrationAllowed;
            return JSONHelper.OutputJSON(handlerContext, DatagridNotificationsPayload.Create(filteredList, canEdit, ddr));
        }
        
        /// <summary>
        /// Permission and email validity are checked in one condition. An unknown UniqueID appends
        /// the posted entry as sent, keeping the client's ID and untrimmed address. A known ID
        /// replaces the stored entry wholesale.
        /// </summary>
        private static HttpErrorCodeEnum UpdateNotification(EnterpriseWebMethodContext handlerContext)
        {
            NotificationEntry entry = JSONHelper.FromJSON<NotificationEntry>(handlerContext);

            JSONException jsonException;
            if(TryCanEdit(handlerContext, entry, out jsonException) && !string.IsNullOrEmpty(entry.EmailAddress) && MailStrategy.ValidateEmail(entry.EmailAddress)) 
            {
                NotificationList notificationList = EnterpriseCacheManager.GetNotificationList(false);

                int idx = notificationList.FindIndex(n => n.UniqueID == entry.UniqueID);
                // The stored entry must belong to a usergroup the user may change
                if(idx != -1 && !TryCanEdit(handlerContext, notificationList[idx], out jsonException))
                    throw jsonException;
                // Invalid index, either not found or something else went wrong, just add it
                if(idx == -1)
                    notificationList.Add(entry);
                else 
                    // Update
                    notificationList[idx] = entry;
                
                // Write to cache and disc
                EnterpriseCacheManager.SetNotificationList(notificationList);

                return HttpErrorCodeEnum.No_Content;
            }
            // When TryCanEdit passed but the address failed validation, jsonException is still
            // null, so a Not_Acceptable exception is created here instead.
            throw jsonException ?? new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }
        
        /// <summary>
        /// Gets a value indicating what method names that are supported by this handler
        /// </summary>
        /// <value>The supported web method names.</value>
        public override string[] SupportedWebMethodNames
        {
            // Only two names are listed; the create, update and delete actions share one name and
            // are told apart by the verb.
            get { return new[] { METHOD_NAME_GET_EMAIL_NOTIFICATIONS, METHOD_NAME_EMAIL_NOTIFICATION }; }
        }
        
        /// <summary>
        /// Process the request
        /// </summary>
        /// <param name="handlerContext">Context</param>
        /// <returns>
        /// An valid http error code enumeration value
        /// </returns>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            // An unknown method name gives Not_Found. A known name with an unhandled verb, such as
            // GET on "emailnotification", gives Method_Not_Allowed.
            switch(handlerContext.ContextName)
            {
                case METHOD_NAME_GET_EMAIL_NOTIFICATIONS:
                    return GetNotificationList(handlerContext);
                case METHOD_NAME_EMAIL_NOTIFICATION:
                    switch(handlerContext.HttpVerb)
                    {
                        case HttpVerbEnum.POST:
                            return CreateNotification(handlerContext);
                        case HttpVerbEnum.PUT:
                            return UpdateNotification(handlerContext);
                        case HttpVerbEnum.DELETE:
                            return DeleteNotification(handlerContext);
                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                default:
                    return HttpErrorCodeEnum.Not_Found;
            }
        }

        /// <summary>
        /// A null entry fails with Not_Acceptable. A GroupAdmin may act only when the entry's
        /// UsergroupID equals their own, a DealerAdmin may act on any usergroup, and every other
        /// security type is refused with Non_Authoritative. On success the out exception is set to
        /// null, which UpdateNotification's ?? fallback depends on.
        /// </summary>
        private static bool TryCanEdit(EnterpriseWebMethodContext handlerContext, NotificationEntry entry, out JSONException exception)
        {
            // Entry validation
            if(entry == null)
            {
                exception = new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
                return false;
            }

            // Only allow to make changes for user own usergroup, unless it's a dealeradmin
            switch(handlerContext.UserSecurityType)
            {
                case Common.Plugin.v1.UserDirectory.SecurityTypeEnum.GroupAdmin:
                   
                    if(entry.UsergroupID != handlerContext.UserUsergroupID)
                    {
                        exception = new JSONException("Not allowed to make changes in this usergroup", HttpErrorCodeEnum.Non_Authoritative, false);
                        return false;
                    }
                    break;
                case Common.Plugin.v1.UserDirectory.SecurityTypeEnum.DealerAdmin:
                    break;
                default:
                    exception = new JSONException("Not allowed to make changes in this usergroup", HttpErrorCodeEnum.Non_Authoritative, false);
                    return false;
            }
            exception = null;
            return true;
        }
    }
}
