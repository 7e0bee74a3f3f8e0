/*
 * Maps the Exchange version reported by the base directory's simple check to an instance of the
 * matching version-specific server class. The instances are made with
 * FormatterServices.GetUninitializedObject, so none of those classes' constructors run. Any
 * version without a case yields null.
 */
using PellaLor.Common.Diagnostics;
using System.Runtime.Serialization;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
  internal sealed class SimpleServerDirectoryEx : SimpleServerDirectory
  {
    internal SimpleServerDirectoryEx()
    {
    }
    
    internal ExchangeServerInstance GetExchangeServerUsingSimpleCheck()
    {
      switch (GetExchangeServerVersionUsingSimpleCheck())
      {
        case ExchangeServerVersionEnum.Exchange2019:
          // GetUninitializedObject skips every constructor and field initializer, so each returned
          // instance starts with all of its fields at their default values.
          return FormatterServices.GetUninitializedObject(typeof(ExchangeServer2019Instance)) as ExchangeServerInstance;
        case ExchangeServerVersionEnum.Exchange2016:
          return FormatterServices.GetUninitializedObject(typeof(ExchangeServer2016Instance)) as ExchangeServerInstance;
        case ExchangeServerVersionEnum.Exchange2013:
          return FormatterServices.GetUninitializedObject(typeof(ExchangeServer2013Instance)) as ExchangeServerInstance;
        case ExchangeServerVersionEnum.Exchange2010:
          return FormatterServices.GetUninitializedObject(typeof(ExchangeServer2010Instance)) as ExchangeServerInstance;
        case ExchangeServerVersionEnum.Exchange2007:
          return FormatterServices.GetUninitializedObject(typeof(ExchangeServer2007Instance)) as ExchangeServerInstance;
        case ExchangeServerVersionEnum.Exchange2003:
          return FormatterServices.GetUninitializedObject(typeof(ExchangeServer2003Instance)) as ExchangeServerInstance;
        case ExchangeServerVersionEnum.Exchange2000:
          return FormatterServices.GetUninitializedObject(typeof(ExchangeServer2000Instance)) as ExchangeServerInstance;
        // Enum values without a matching case fall through to here, so callers must test the
        // result for null before using it.
        default:
          return null;                    
      }
    }
  } // SimpleServerDirectoryEx
} // PellaLor.Exchange.Platform.Exchange.Server
