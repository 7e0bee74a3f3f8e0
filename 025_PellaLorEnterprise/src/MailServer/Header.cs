/*
 * Value type for one mail header: a key, a value and a WriteEml flag, all set once by the
 * constructor and read-only after; FilterResult.SetHeader creates these.
 */
namespace PellaLor.Enterprise.MailServer
{
 public struct Header : IHeader
 {
  #region private variables
  private string	_key;
  private string	_value;
  private bool		_writeEml;

  #endregion

  #region Constructor
  public Header(string key, string value, bool writeEml)
  {
   _key = key;
   _value = value;
   _writeEml = writeEml;
  }
  #endregion

  #region Public functions
  public string Key 
  {
   get{return _key;}
  }

  public string Value
  {
   get{return _value;}
  }

  public bool WriteEml
  {
   get{return _writeEml;}
  }
  #endregion
 }
}
