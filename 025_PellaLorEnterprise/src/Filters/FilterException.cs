namespace PellaLor.Enterprise.Filters
{
 using System;

 /// <summary>
 /// A failure of a filter, named by the filter's module GUID.
 /// </summary>
 [Serializable]
 public class FilterException : Exception
 {
  public FilterException(Guid moduleGUID, string message)
   : base(message + " (filter " + moduleGUID.ToString("B") + ")")
  {
   ModuleGUID = moduleGUID;
  }

  public FilterException(Guid moduleGUID, string message, Exception innerException)
   : base(message + " (filter " + moduleGUID.ToString("B") + ")", innerException)
  {
   ModuleGUID = moduleGUID;
  }

  protected FilterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
   : base(info, context)
  {
  }

  public Guid ModuleGUID { get; private set; }
 }
}
