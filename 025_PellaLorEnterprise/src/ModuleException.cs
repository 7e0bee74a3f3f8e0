/*
 * Exception whose message starts with the module GUID in hyphenated "D" format, followed by ": "
 * and the text when one is given.
 */
namespace PellaLor.Enterprise
{
 using System;
 
 public class ModuleException : ApplicationException
 {
  public ModuleException(Guid moduleGuid) : base(moduleGuid.ToString("D"))
  {
  }

  public ModuleException(Guid moduleGuid, string message) : base(moduleGuid.ToString("D") + ": " + message)
  {
  }

  public ModuleException(Guid moduleGuid, string message, Exception innerException) : base (moduleGuid.ToString("D") + ": " + message, innerException)
  {
  }
 }
}
