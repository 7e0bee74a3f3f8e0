/*
 * A console entry point for the InstallAware install step. It registers the loggers, then checks
 * for exactly one non-empty identifier argument. With that argument it prepares the framework
 * install path, grants built-in Users read and write on the whitelabel registry key, and scans the
 * assembly folder for SolutionInstallAwareProcessor types. Each processor found has OnInstall and
 * CreateSolutionServiceExe called on it.
 */
#region Using Directives

using System;
using PellaLor.Common.IO;
using PellaLor.Common.Platform.NETFramework;
using PellaLor.Common.Windows.Applications.InstallAware;
using PellaLor.Common;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;

#endregion

namespace PellaLor.Common.Windows.Applications.InstallAware
{
    internal sealed class OnInstallApplication : ConsoleApplicationEntryPoint
    {
        const string APPLICATION_NAME = "OnInstall";

        public OnInstallApplication() : base(APPLICATION_NAME)
        {
        }

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

        protected override void InitializeLanguageResources()
        {
        }

        /// <summary>
        /// The exit code is 1 unless there is exactly one argument. A single empty argument still
        /// returns 0 but skips all install work.
        /// </summary>
        protected override int ExecuteConsoleApplication(String[] args)
        {
            #region Bootstrapping

            // This runs before the argument check, so the loggers are registered on every call,
            // including calls that return 1.
            InstallAwareBootstrapper bootstrapper = new InstallAwareBootstrapper();
            bootstrapper.RunBootstrapper();


            #endregion


            if (args.Length == 1)
            {
                String identifier = args[0];
                if (!String.IsNullOrEmpty(identifier))
                {
                    FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
                    // Allow users read and write access to the registry subkey of the whitelabel.
                    try
                    {
                        // The group is found from its well-known SID rather than a fixed name, and
                        // Translate turns it into the account name needed for the access rule.
                        SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                        NTAccount usersNtAccount = users.Translate(typeof(NTAccount)) as NTAccount;
                        if (usersNtAccount != null)
                        {
                            // Opens the key with write access so its ACL can be changed. If the
                            // key is absent this returns null and no rule is added.
                            RegistryKey rk = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath, true);
                            if (rk != null)
                            {
                                // Only the Access section is read and written back, so owner and
                                // audit settings are left as they are.
                                RegistrySecurity rs = rk.GetAccessControl(AccessControlSections.Access);
                                // The inheritance flags carry the rule down to subkeys, and
                                // PropagationFlags.None keeps it on this key as well.
                                RegistryAccessRule rar = new RegistryAccessRule(usersNtAccount.ToString(), RegistryRights.ReadKey | RegistryRights.WriteKey, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
                                rs.AddAccessRule(rar);
                                rk.SetAccessControl(rs);
                                rk.Close();
                                rk = null;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Don't let this break large parts of the system if it was to fail.
                    }

                    #region Install

                    // Searches the *.dll files in the assembly path for types of
                    // SolutionInstallAwareProcessor.
                    AssemblyInspector inspector = new AssemblyInspector(Configuration.AssemblyPath, typeof(SolutionInstallAwareProcessor));
                    inspector.RequiresMarshalByRef = false;
                    inspector.SearchPattern = @"*.dll";

                    // A zero result skips the whole processor loop.
                    if (inspector.PerformSearch() != 0)
                    {
                        foreach (AssemblyInspector.AssemblyInformation assemblyInfo in inspector.FoundAssemblies)
                        {
                            foreach (String typeName in assemblyInfo.TypeNames)
                            {
                                SolutionInstallAwareProcessor processor = null;

                                try
                                {

                                    // Each type is created with no constructor arguments. If the
                                    // instance is not a SolutionInstallAwareProcessor, the cast
                                    // gives null and the type is skipped.
                                    processor = AssemblyInspector.CreateInstance(typeName, assemblyInfo.Filename, new object[0]) as SolutionInstallAwareProcessor;
                                    if (processor != null)
                                    {
                                        processor.OnInstall(identifier);
                                    }
                                }
                                catch
                                {
                                    // Ignore
                                }
                                finally
                                {

                                    // Because this sits in finally, CreateSolutionServiceExe is
                                    // still tried when OnInstall throws, but only if the instance
                                    // was created. Its errors are swallowed, so the loop always
                                    // moves on to the next type.
                                    if (processor != null)
                                    {
                                        try
                                        {
                                            processor.CreateSolutionServiceExe();
                                        }
                                        catch
                                        {
                                            // Ignore this error -> at least one hopefully succeeded
                                        }
                                    }
                                }

                            }



                        }
                    }

                    #endregion



                }
                // Returns 0 no matter how the processors fared.
                return 0;
            }
            return 1;



        }


    }
}
