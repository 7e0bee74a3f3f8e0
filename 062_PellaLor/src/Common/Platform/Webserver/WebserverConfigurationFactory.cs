/*
 * Builds web server configuration objects through a single factory instance that the static
 * constructor creates and Current exposes. GetWebserverConfiguration turns a requested server kind
 * into a concrete configuration class and creates it through CreateInstance, which checks the
 * exact Type against a fixed list. For any IIS kind, the requested version only selects the IIS
 * branch. The version that IISConfigurationBase detects on the machine then replaces it, so asking
 * for IIS5 on a host detected as IIS7 returns an IIS7Configuration. A type or kind with no match
 * raises a plain Exception.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform.IIS.W3C;
namespace PellaLor.Common.Platform.Webserver
{
	/// <summary>
	/// Factory for getting connection to supported webservers
	/// </summary>
	[ComVisible(false)]
	public sealed class WebserverConfigurationFactory : IFactory
	{
	    /// <summary>
	    /// The constructor is private, so the instance built by the static constructor is the only
	    /// one.
	    /// </summary>
	    private WebserverConfigurationFactory() { }

		/// <summary>
		/// Gets the current configured object
		/// </summary>
		public static WebserverConfigurationFactory Current
		{
			get { return _instance; }
		}

	    /// <summary>
	    /// The getter returns a constant and ignores the factory's state.
	    /// </summary>
	    public SingletonDisposeStrategyEnum DisposeStrategy
	    {
	        get { return SingletonDisposeStrategyEnum.SelfMaintained; }
	    }

#region IFactory interface implementation

	    public void Dispose()
	    {
	        // No resources are released here; the call only suppresses finalization.
	        GC.SuppressFinalize(this);
	    }

	    public object CreateInstance(Type type)
	    {
            // Types are compared for exact equality, so a subclass or an interface of a listed
            // class falls through to the exception.
            if (type == typeof(PellaLorWebserverConfiguration))
            {
                return new PellaLorWebserverConfiguration();
            }
            if (type == typeof(IIS5Configuration))
            {
                return new IIS5Configuration();
            }
            if (type == typeof(IIS6Configuration))
            {
                return new IIS6Configuration();
            }
            if (type == typeof(IIS7Configuration))
            {
                return new IIS7Configuration();
            }
            if (type == typeof(IIS8Configuration))
            {
                return new IIS8Configuration();
            }
	        throw new Exception("Unknown IIS type");
	    }

	    /// <summary>
	    /// Returns the configuration of the solution's own web server, the administration module's
	    /// service that the whitelabel configuration names (WebserverServiceName).
	    /// </summary>
	    public IWebserverConfiguration GetWebserverConfiguration()
	    {
	        return GetWebserverConfiguration(WebserverTypeEnum.PellaLor);
	    }

	    public IWebserverConfiguration GetWebserverConfiguration(WebserverTypeEnum type)
	    {
	        if (type == WebserverTypeEnum.PellaLor)
	        {
	            return CreateInstance(typeof(PellaLorWebserverConfiguration)) as IWebserverConfiguration;
	        }
	        else if (type == WebserverTypeEnum.IIS5 ||
	                 type == WebserverTypeEnum.IIS6 ||
	                 type == WebserverTypeEnum.IIS7 ||
                     type == WebserverTypeEnum.IIS8 ||
                     type == WebserverTypeEnum.IIS10)
	        {
	            // The caller's IIS version is overwritten by the detected one. The value passed in
	            // only decides that this branch is taken.
	            type = IISConfigurationBase.GetIISVersionNumber();
	            switch (type)
	            {
	                case WebserverTypeEnum.IIS5:
	                    return CreateInstance(typeof (IIS5Configuration)) as IWebserverConfiguration;
	                case WebserverTypeEnum.IIS6:
	                    return CreateInstance(typeof (IIS6Configuration)) as IWebserverConfiguration;
	                case WebserverTypeEnum.IIS7:
	                    return CreateInstance(typeof (IIS7Configuration)) as IWebserverConfiguration;
                    case WebserverTypeEnum.IIS8:
                	    return CreateInstance(typeof(IIS8Configuration)) as IWebserverConfiguration;
                    // A detected IIS10 is served by IIS8Configuration, because CreateInstance has
                    // no IIS10 class.
                    case WebserverTypeEnum.IIS10:
                	    return CreateInstance(typeof(IIS8Configuration)) as IWebserverConfiguration;
	            }
	        }

	        // Reached for non-IIS kinds other than PellaLor, and for detected versions the switch
	        // does not handle.
	        throw new Exception("Unknown Webserver type");
	    }

#endregion

#region Singleton stuff

	    private static readonly WebserverConfigurationFactory _instance;

	    /// <summary>
	    /// The static constructor runs before Current is first read, so Current never sees an
	    /// unassigned field.
	    /// </summary>
	    static WebserverConfigurationFactory()
	    {
	        _instance = new WebserverConfigurationFactory();
	    }

#endregion
	}
}
