/*
 * Creates, configures, starts, stops and removes the IIS website "PellaLor Administration" and its
 * application pools through Microsoft.Web.Administration. Each method opens its own ServerManager
 * and edits the configuration in memory. It saves those edits with CommitChanges before the
 * manager is disposed, so edits made without that call are lost. The methods that touch IIS catch
 * every exception and report it as false instead of throwing. InstallAdministrationWeb commits the
 * new site first and then calls IISHelper routines for the pool, ASP.NET and start-up, so those
 * routines find the site already saved.
 */
using System.IO;
using System.Reflection;
using Microsoft.Web.Administration;
using PellaLor.Enterprise.Tools.Service;

namespace PellaLor.Enterprise.Tools.IIS
{
    class IIS70Helper
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated; every member is static.
        /// </summary>
        private IIS70Helper()
        {
        }

        internal static bool RecycleApplicationPool(string poolName)
        {
            return true;
        }

        /// <summary>
        /// Both flags may be set, which restarts the site. Stop runs before start, and each change
        /// is committed on its own. A missing site returns true with nothing done.
        /// </summary>
        internal static bool StartStopWebsite(bool stop, bool start)
        {
            bool ret = true;
            try
            {
                using (ServerManager svrMgr = new ServerManager())
                {
                    Site website = svrMgr.Sites["PellaLor Administration"];
                    if (website != null)
                    {
                        if (stop)
                        {
                            website.Stop();
                            // The stop is committed before Start is called, so a restart passes
                            // through a saved stopped state.
                            svrMgr.CommitChanges();
                        }
                        if (start)
                        {
                            website.Start();
                            svrMgr.CommitChanges();
                        }
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        internal static bool DeleteAppPool(string poolName)
        {
            bool ret = true;
            try
            {
                using (ServerManager svrMgr = new ServerManager())
                {
                    // The indexer gives null for an unknown name, so deleting a pool that does not
                    // exist still succeeds and returns true.
                    ApplicationPool pool = svrMgr.ApplicationPools[poolName];
                    if (pool != null)
                    {
                        svrMgr.ApplicationPools.Remove(pool);
                    }
                    // This commits even when nothing was removed, which writes the configuration
                    // unchanged.
                    svrMgr.CommitChanges();
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        internal static bool CreateAppPool(string poolName)
        {
            bool ret = true;
            try
            {
                using (ServerManager svrMgr = new ServerManager())
                {
                    // Add throws when a pool of that name already exists; the catch turns that
                    // into false, and the existing pool is left untouched.
                    ApplicationPool pool = svrMgr.ApplicationPools.Add(poolName);
                    if (pool != null)
                    {
                        // The pool is set to the Classic pipeline and CLR version 2.0 before the
                        // single commit, so the pool is saved with these settings.
                        pool.ManagedPipelineMode = ManagedPipelineMode.Classic;
                        pool.ManagedRuntimeVersion = "v2.0";
                        svrMgr.CommitChanges();
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        internal static bool SetAppPool()
        {
            bool ret = true;
            try
            {
                // The site is linked to the pool only when IISHelper.CreateAppPool reports true. A
                // failure there returns true here without any change.
                if (IISHelper.CreateAppPool())
                {
                    using (ServerManager svrMgr = new ServerManager())
                    {
                        Site website = svrMgr.Sites["PellaLor Administration"];
                        if (website != null)
                        {
                            // Applications[0] is the site's first application, which for a site
                            // made with Sites.Add is its root. The pool name here must match the
                            // name the pool was created under.
                            website.Applications[0].ApplicationPoolName = "PellaLorApplicationPool";
                            svrMgr.CommitChanges();
                        }
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        internal static bool InstallAdministrationWeb()
        {
            bool ret = true;
            try
            {
                // The site root is one folder above the running executable's folder. For example,
                // an executable in <root>\bin gives a physical path of <root>.
                string instPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)).FullName;
                using (ServerManager svrMgr = new ServerManager())
                {
                    // Sites.Add throws if a site with this name already exists, so a second
                    // install returns false before any settings are written.
                    Site website = svrMgr.Sites.Add("PellaLor Administration", instPath, IISHelper.GetAdministrationPort());
                    website.ServerAutoStart = true;

                    // Each GetSection call below passes the site name as a location path, so the
                    // settings apply only to this site and not server-wide.
                    Microsoft.Web.Administration.Configuration webCfg = svrMgr.GetApplicationHostConfiguration();

                    // Windows Authentication
                    ConfigurationSection section = webCfg.GetSection("system.webServer/security/authentication/windowsAuthentication", "PellaLor Administration");
                    section.SetAttributeValue("enabled", true);

                    // HTTP keep alive
                    section = webCfg.GetSection("system.webServer/httpProtocol", "PellaLor Administration");
                    section.SetAttributeValue("allowKeepAlive", true);

                    // Default Document
                    ConfigurationElementCollection defaultDocFilesCollection = webCfg.GetSection("system.webServer/defaultDocument", "PellaLor Administration").GetCollection("files");
                    // Inherited default documents are cleared so that only the two files below
                    // apply. IIS tries them in the order added: default.aspx first, then
                    // default.htm.
                    defaultDocFilesCollection.Clear();

                    ConfigurationElement addFileElement = defaultDocFilesCollection.CreateElement();
                    addFileElement["value"] = @"default.aspx";
                    defaultDocFilesCollection.Add(addFileElement);
                    addFileElement = defaultDocFilesCollection.CreateElement();
                    addFileElement["value"] = @"default.htm";
                    defaultDocFilesCollection.Add(addFileElement);

                    // The site has to be committed before the following calls, which open their
                    // own ServerManager and look the site up by name.
                    svrMgr.CommitChanges();
                }

                // The results of these three calls are ignored. Only an exception makes this
                // method return false.
                IISHelper.SetAppPool();
                FrameWorkHelper.EnableASPNet();
                IISHelper.StartWebsite();
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        internal static bool RemoveAdministrationWeb()
        {
            try
            {
                using (ServerManager svrMgr = new ServerManager())
                {
                    Site website = svrMgr.Sites["PellaLor Administration"];
                    if (website != null)
                    {
                        svrMgr.Sites.Remove(website);
                        svrMgr.CommitChanges();

                        // The pool is deleted only when the site existed. The site removal is
                        // committed first, so the pool is no longer assigned to a site when it is
                        // deleted.
                        IISHelper.DeleteAppPool();
                    }
                }
                // This also returns true when there was no site to remove.
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
