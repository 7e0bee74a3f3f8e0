using System;

namespace PellaLor.Common.Policy.Filter
{
  /// <summary>
  /// Filters are sorted by these values, so run order follows the numbers, not the declaration
  /// order. ExpressionPattern (2500) is declared before CapsLock (2100), yet its value is higher.
  /// Antivirus and Spyware both use 0, so these constants do not fix their relative order. The gaps
  /// between values leave room for new filters without renumbering.
  /// </summary>
  public static class FilterConstants
  {
    /// <summary>
    /// = 0
    /// </summary>
    public const Int32 AntivirusFilterOrder = 0;

    /// <summary>
    /// = 0
    /// </summary>
    public const Int32 SpywareFilterOrder = 0;

    /// <summary>
    /// = 400
    /// </summary>
    public const Int32 IPAddressFilterOrder = 400;

    /// <summary>
    /// = 500
    /// </summary>
    public const Int32 SenderPolicyFrameworkOrder = 500;

    /// <summary>
    /// = 600
    /// </summary>
    public const Int32 PrivacyInformationPatternFilterOrder = 600;

    /// <summary>
    /// = 750
    /// </summary>
    public const Int32 DKIMFilterOrder = 750;

    /// <summary>
    /// = 900
    /// </summary>
    public const Int32 AddressCountFilterOrder = 900;

    /// <summary>
    /// = 1000
    /// </summary>
    public const Int32 SenderFilterOrder = 1000;

    /// <summary>
    /// = 2000
    /// </summary>
    public const Int32 ContentFilterOrder = 2000;

    /// <summary>
    /// = 2500
    /// </summary>
    public const Int32 ExpressionPatternFilterOrder = 2500;

    /// <summary>
    /// = 2100
    /// </summary>
    public const Int32 CapsLockFilterOrder = 2100;

    /// <summary>
    /// = 3000
    /// </summary>
    public const Int32 CommunityFilterOrder = 3000;

    /// <summary>
    /// = 3100
    /// </summary>
    public const Int32 StockFilterOrder = 3100;

    /// <summary>
    /// = 3200
    /// </summary>
    public const Int32 PhishTankFilterOrder = 3200;

    /// <summary>
    /// = 4000
    /// </summary>
    public const Int32 SafeBrowsingFilterOrder = 4000;

    /// <summary>
    /// = 4500
    /// </summary>
    public const Int32 DNSBLFilterOrder = 4500;

    /// <summary>
    /// = 4750
    /// </summary>
    public const Int32 UriDnsBlacklistFilterOrder = 4750;

    /// <summary>
    /// = 5000
    /// </summary>
    public const Int32 LanguageFilterOrder = 5000;

    /// <summary>
    /// = 9000
    /// </summary>
    public const Int32 AggregatedSpamScoreFilterOrder = 9000;

    /// <summary>
    /// = 9999
    /// </summary>
    public const Int32 TrustedSenderFilterOrder = 9999;

    /// <summary>
    /// = 10000
    /// </summary>
    public const Int32 LingerFilterOrder = 10000;

    /// <summary>
    /// = 10001
    /// </summary>
    public const Int32 GreylistingFilterOrder = 10001;
  }
}
