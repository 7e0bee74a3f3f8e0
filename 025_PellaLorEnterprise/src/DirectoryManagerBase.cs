/*
 * Declares two contracts: a filter manager that holds the processing order as filter GUIDs,
 * reloads, and hands out and takes back filter instances by GUID; and a mail processor that
 * screens and processes SMTP messages.
 */
namespace PellaLor.Enterprise
{
 using PellaLor.Enterprise.MailServer;
 using PellaLor.Enterprise.UserDirectory;
 using PellaLor.Enterprise.Filters;
 using System;
 using System.Net.Mail;

 #region FilterManagerBase
 public interface IFilterManager : IDisposable
 {
  Guid[] FilterProcessingOrder
  { get; set; }

  void Reload();

  IFilter NewInstanceOf(Guid pFilterGuid);

  void ReleaseInstanceOf(Guid pFilterGuid, IFilter pFilter);
 }

 #endregion

 #region EngineerBase

 public interface IMailProcessor
 {
  /// <summary>
  /// Both take the addresses by ref, so an implementation may change the caller's recipient and
  /// sender values.
  /// </summary>
  int ShouldProcessMessage(ref string[] toAddrs, ref string fromAddrs);

  FILTER_RESPONSE ProcessSMTPMessage(ref string messageID, ref string message, ref string fromAddr, ref string[] toAddrs, out string response);
 }
 #endregion
}
