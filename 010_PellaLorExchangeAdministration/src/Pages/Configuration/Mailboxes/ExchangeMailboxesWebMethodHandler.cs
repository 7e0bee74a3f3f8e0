/*
 * Mailbox web methods for Exchange users. Creating a single mailbox and fetching the create
 * template both answer Not_Found, a user's state is assigned directly on the IExchangeUser, and
 * posted mailbox JSON is read as a concrete ExchangeUser.
 */
namespace PellaLor.Exchange.Administration.Pages.Configuration.Mailboxes
{
  using PellaLor.Common.Net.Http;
  using PellaLor.Common.UserDirectory;
  using PellaLor.Common.Web;
  using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes;
  using PellaLor.Exchange.UserDirectory;

  internal sealed class ExchangeMailboxesWebMethodHandler : EnterpriseMailboxesWebMethodHandler<IExchangeUser>
  {
    /// <summary>
    /// Not_Found is returned for every request, whatever the context holds.
    /// </summary>
    protected override HttpErrorCodeEnum CreateSingleMailbox(Enterprise.Administration.WebMethods.EnterpriseWebMethodContext handlerContext)
    {
      return HttpErrorCodeEnum.Not_Found;
    }

    protected override HttpErrorCodeEnum GetCreateMailboxTemplate(Enterprise.Administration.WebMethods.EnterpriseWebMethodContext handlerContext)
    {
      return HttpErrorCodeEnum.Not_Found;
    }

    protected override void SetMailboxUserState(IExchangeUser user, UserStateEnum userState) { user.UserState = userState; }

    protected override IExchangeUser DeserializeMailbox(Enterprise.Administration.WebMethods.EnterpriseWebMethodContext handlerContext)
    {
      // The JSON is deserialized into the concrete ExchangeUser class and returned as the
      // IExchangeUser the handler works with.
      return JSONHelper.FromJSON<ExchangeUser>(handlerContext);
    }
  }
}
