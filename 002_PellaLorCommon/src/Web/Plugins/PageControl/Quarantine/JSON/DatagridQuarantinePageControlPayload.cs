/*
 * Turns a list of quarantined emails into one page of data-grid rows. It sorts the whole list by
 * the requested column and direction, cuts out the requested page, and prepares each row's text
 * for browser display. TotalCount reports the size of the full list, not of the page.
 */
using System;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine.JSON
{
  /// <summary>
  /// Represents the quarantine page control payload.
  /// </summary>
  public sealed class DatagridQuarantinePageControlPayload : DataGridDataList<QuarantinedEmailInfo>
  {
    /// <summary>
    /// Creates a data grid payload for the quarantine page control.
    /// </summary>
    /// <param name="emailList">The email list.</param>
    /// <param name="ddr">The DDR.</param>
    /// <returns></returns>
    internal static DatagridQuarantinePageControlPayload Create(QuarantinedEmailInfoList emailList, QuarantinePageControlGridDataRequest ddr)
    {
      // A null list becomes an empty one, giving TotalCount 0 and an empty Data array.
      if (emailList == null)
      {
        emailList = new QuarantinedEmailInfoList(0);
      }

      emailList.Sort
        (
          delegate(QuarantinedEmailInfo e1, QuarantinedEmailInfo e2)
          {
            int result = 0;

            // Column 1 sorts by sender and column 2 by subject, both case-insensitively in the
            // current culture. Any other index sorts by received time with the newest first.
            switch (ddr.SortColumnIndex)
            {
              case 1:
                result = String.Compare(e1.From, e2.From, StringComparison.CurrentCultureIgnoreCase);
                break;
              case 2:
                result = String.Compare(e1.Subject, e2.Subject, StringComparison.CurrentCultureIgnoreCase);
                break;
              default:
                result = e1.Received.CompareTo(e2.Received);
                result *= -1;
                break;
            }

            // Descending reverses whichever order was chosen, so on the default received column it
            // yields the oldest first.
            if (ddr.SortDirection == SortDirectionEnum.desc)
            {
              result *= -1;
            }

            return result;
          }
        );

      int pageNumberZeroIndex = ddr.PageNumber;
      // Page numbers are used as one-based. With 25 emails, PageSize 10 and PageNumber 3, start is
      // 20 and stop is 25, so Data holds 5 rows. A page past the end clamps both to 25 and gives
      // an empty page, and PageSize -1 returns every email.
      int startIndex = ddr.PageSize != -1 ? Math.Min((pageNumberZeroIndex - 1) * ddr.PageSize, emailList.Count) : 0;
      int stopIndex = ddr.PageSize != -1 ? Math.Min((pageNumberZeroIndex) * ddr.PageSize, emailList.Count) : emailList.Count;

      DatagridQuarantinePageControlPayload result = new DatagridQuarantinePageControlPayload();
      result.TotalCount = emailList.Count;
      result.PageNumber = pageNumberZeroIndex;
      result.Data = new QuarantinedEmailInfo[stopIndex - startIndex];

      int resultIndex = 0;
      for (int i = startIndex; i < stopIndex; i++)
      {
        result.Data[resultIndex] = emailList[i].EnsureTextFormattingForBrowserDisplay();
        resultIndex++;
      }

      return result;
    }

    protected override JsonAttributeSerializer[] GetAttributeSerializers(JsonWriter writer)
    {
      return null;
    }
  }
}
