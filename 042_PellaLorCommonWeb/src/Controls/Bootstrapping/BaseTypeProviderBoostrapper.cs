using System;

namespace PellaLor.Common.Web.Controls.Bootstrapping
{
  /// <summary>Bootstrapper for <see cref="PellaLor.Common.Web.Controls.BaseTypeProvider" />.</summary>
  public abstract class BaseTypeProviderBoostrapper : IBootstrapper
  {
    /// <summary>Run bootstrap code.</summary>
    public virtual void RunBootstrapper()
    {
      // Throws if run twice, because the registry adds with Dictionary.Add and rejects a duplicate
      // key.
      BaseTypeProvider.Add(BaseTypeProvider.MAILBOX_SEARCHCONTROL, GetMailboxSearchControlType());
    }

    /// <summary>Gets the mailbox search control type.</summary>
    /// <returns>Mailbox search control type.</returns>
    protected abstract Type GetMailboxSearchControlType();
  }
}
