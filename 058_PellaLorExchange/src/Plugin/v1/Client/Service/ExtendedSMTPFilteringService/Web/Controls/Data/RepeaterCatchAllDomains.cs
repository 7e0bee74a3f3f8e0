namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
  /// <summary>
  /// The domains a catch-all mailbox monitors, one row with a delete button each: the rows of the wildcard
  /// addresses' repeater, whose delete click is the domain's.
  /// </summary>
  public sealed class RepeaterCatchAllDomains : RepeaterMailboxWildcardAddresses
  {
    /// <summary>
    /// When a domain's delete button is clicked. Delegate for event handlers.
    /// </summary>
    internal delegate void DeleteDomainDelegate(string domain);

    internal event DeleteDomainDelegate DeleteDomain;

    public RepeaterCatchAllDomains()
    {
      DeleteWildcardAddress += delegate(string domain)
      {
        if (DeleteDomain != null)
        {
          DeleteDomain(domain);
        }
      };
    }
  }
}
