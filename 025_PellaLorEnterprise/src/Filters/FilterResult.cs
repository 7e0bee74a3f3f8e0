/*
 * Value type holding a filter's verdict: a main result, a post-filter result, and a list of
 * headers to add to the message. SetHeader appends Header values and GetHeaders copies them out as
 * an IHeader array.
 */
namespace PellaLor.Enterprise.Filters
{
 using System.Collections;
 using PellaLor.Enterprise.MailServer;

 public struct FilterResult : IFilterResult
 {
  #region private declarations
  private ArrayList _headers;
  private FILTER_RESPONSE _result;
  private FILTER_RESPONSE _postResult;

 #endregion

  #region public methods and functions

  /// <summary>
  /// Only this constructor creates the header list; a default FilterResult has none, so SetHeader
  /// and GetHeaders throw on it. Copies of the struct share one list, so a header added through one
  /// copy shows in all of them.
  /// </summary>
  public FilterResult(FILTER_RESPONSE result, FILTER_RESPONSE postResult)
  {
   _result = result;
   _postResult = postResult;
   _headers = new ArrayList();
  }
        
  // Filter Result
  public FILTER_RESPONSE Result
  {
   get {return _result;}
   set {_result = value;}
  }

  // Post Filter Result
  public FILTER_RESPONSE PostResult 
  {
   get {return _postResult;}
   set {_postResult = value;}
  }

  public IHeader[] GetHeaders() 
  {
   return _headers.ToArray(typeof(IHeader)) as IHeader[];
  }

  public void SetHeader(string key, string value, bool writeEML)
  {
   _headers.Add(new Header(key, value, writeEML));
  }
  #endregion
 }
}
