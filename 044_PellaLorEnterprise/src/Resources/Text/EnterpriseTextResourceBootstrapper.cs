/*
 * Registers the two base text resource folders, common first and then enterprise; a subclass
 * implements the public RunBootstrapper and calls the protected overload with its initializer.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Resources.Text
{
  public abstract class EnterpriseTextResourceBootstrapper : IBootstrapper
  {
    protected EnterpriseTextResourceBootstrapper()
    { }

    public abstract void RunBootstrapper();

    /// <summary>
    /// Runs the bootstrapper. <seealso cref="PellaLor.Common.IBootstrapper"/>
    /// </summary>
    protected void RunBootstrapper(TextResource.ResourcePathInitializer resourcePathInitializer)
    {
      // Both folders are added with the Base type, in this order.
      resourcePathInitializer.AddResourcePath("App\\Resources\\Common\\Text",
                                              TextResource.TextResourceItem.TextResourceTypeEnum.Base);

      resourcePathInitializer.AddResourcePath("App\\Resources\\Enterprise\\Text",
                                              TextResource.TextResourceItem.TextResourceTypeEnum.Base);
    }
  }
}
