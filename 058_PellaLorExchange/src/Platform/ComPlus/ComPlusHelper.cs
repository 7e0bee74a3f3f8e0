/*
 * Registers, unregisters, starts, stops and sets the run-as identity of COM+ applications on the
 * local machine. Registration runs RegSvcs.exe from the framework folder through a late-bound
 * WScript.Shell, after EnsureCOMPlusSystemRunning has had a chance to start the COM+ system
 * service. The other operations each build a short-lived ComPlusCatalogHelper, look the
 * application up by name with GetObject, act through MasterCatalog, and dispose the helper in a
 * finally block so every COM reference it holds is released. Failures are logged through
 * ExceptionLog and reported as false rather than thrown, except in RunRegSvcs.
 */
using System;
using Microsoft.COM.ComAdmin;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.NETFramework;
using PellaLor.Common.Platform.Service;

namespace PellaLor.Exchange.Platform.ComPlus
{
    public static class ComPlusHelper
    {
        /// <summary>
        /// Returns true without checking the service on any system that is neither a "Small
        /// business" product type nor Vista; on those two it returns whether starting the COMSysApp
        /// service succeeded.
        /// </summary>
        public static bool EnsureCOMPlusSystemRunning()
        {
            // The product-type match is case-insensitive.
            bool smallbusiness =
                Functions.StringCompareIgnoreCase(OSInfoEx.GetOperatingProductType(),
                                                  "Small business");
            bool isVistaVersion = OSInfoEx.GetOperatingSystemType() == OperatingSystemVersionEnum.Vista;
            if (smallbusiness || isVistaVersion)
            {
                bool started = ServiceHelper.StartService("COMSysApp");
                if (!started)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Registers the com plus component.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        public static bool RegisterComPlusComponent(string filepath)
        {
            // An empty parameter string makes RunRegSvcs add no switch, so RegSvcs performs a
            // registration.
            return RunRegSvcs(filepath, string.Empty);
        }

        /// <summary>
        /// Unregisters the com plus component.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        public static bool UnRegisterComPlusComponent(string filepath)
        {
            // The "/u" switch is passed ahead of the quoted file path so RegSvcs removes the
            // registration.
            return RunRegSvcs(filepath, "/u");
        }

        /// <summary>
        /// A missing file counts as success (true) and nothing is run. Unlike the catalog methods,
        /// a COM+ system that cannot be started or an empty framework path raises an exception
        /// instead of returning false.
        /// </summary>
        private static bool RunRegSvcs(string filepath, string parameters)
        {
            if (FileHelper.FileExists(filepath))
            {
                if (EnsureCOMPlusSystemRunning())
                {
                    // The framework folder must contain RegSvcs.exe for the command to work; an
                    // empty or null result goes to the exception below.
                    string fx = FrameWorkHelper.GetFrameworkPath(FrameWorkHelper.SolutionFrameworkType, true, false, false);
                    if (!string.IsNullOrEmpty(fx))
                    {
                        // Example: parameters "/u" and filepath C:\a\b.dll give "<fx>\RegSvcs.exe
                        // /u "C:\a\b.dll"", while empty parameters give "<fx>\RegSvcs.exe
                        // "C:\a\b.dll"" with no extra space.
                        string cmdline = string.Format(
                            "{0} {1}\"{2}\"",
                            System.IO.Path.Combine(fx, "RegSvcs.exe"),
                            string.IsNullOrEmpty(parameters) ? string.Empty : parameters + " ", filepath);

                        // WScript.Shell is created by ProgID and called by reflection, so no
                        // compile-time reference to the scripting library is needed.
                        Type t_shell = Type.GetTypeFromProgID("WScript.Shell");
                        object o_shell = Activator.CreateInstance(t_shell);
                        // Run is called with window style 0 (hidden) and wait set to true, so the
                        // call blocks until RegSvcs ends and returns its exit code; only 0 is success.
                        return Convert.ToInt32(t_shell.InvokeMember("Run", System.Reflection.BindingFlags.InvokeMethod, null, o_shell, new object[] { cmdline, 0, true })) == 0;
                    }
                    throw new Exception("Failed to acquire framework 4.0 path");
                }
                throw new Exception("COM+ system not functioning properly");
            }
            return true;
        }

        /// <summary>
        /// Starts the com plus component.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        public static bool StartComPlusComponent(string applicationName)
        {
            // The do/while runs with count 3, 2 and 1, so there are at most three attempts. A
            // one-second sleep follows every failed attempt, including the last one, before the
            // method gives up.
            const int maxRetries = 3;
            int count = maxRetries; // at least try once

            do
            {
                ComPlusCatalogHelper helper = null;
                COMAdminCatalogObject package = null;
                COMAdminCatalog adminCatalog = null;

                // A missing application (package null) throws nothing and simply falls through to
                // the sleep, so it is retried like an error.
                try
                {
                    // Instantiate the COM Administration catalog objects (COM+)
                    helper = new ComPlusCatalogHelper();

                    // Find the requested application
                    package = helper.GetObject(applicationName);

                    if (package != null)
                    {
                        adminCatalog = helper.MasterCatalog;
                        adminCatalog.StartApplication(applicationName);
                        // Returning here still runs the finally block, which disposes the helper
                        // and releases the catalog objects.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Only during the third attempt (count 1) is the exception inspected. On
                    // earlier attempts every error is just logged and retried.
                    if (count - 1 <= 0) // on last call try if it's something known
                    {
                        if (ex is COMException)
                        {
                            // This one HRESULT on the final attempt is logged at Information level
                            // and treated as a successful start. Any other error code, or a
                            // non-COM exception, is logged and leads to false.
                            if ((ex as COMException).ErrorCode == unchecked((int)0x80080005))
                            {
                                if (ExceptionLog.Enabled)
                                {
                                    ExceptionLog.Publish(new Exception("Received the following exception, but most likely because of MS Support Knowledge Article 870655 (https://support.microsoft.com/en-us/kb/870655) - ignoring", ex), ExceptionLevelEnum.Information, false);
                                }
                                return true;
                            }
                        }
                    }

                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Information, false);
                    }
                }
                finally
                {
                    package = null;
                    adminCatalog = null;
                    if (helper != null)
                    {
                        helper.Dispose();
                        helper = null;
                    }
                }

                // A successful start never reaches this line, because the return inside try exits
                // the loop first.
                System.Threading.Thread.Sleep(1000); // wait a second before retry
            } while (--count > 0);

            return false;
        }

        /// <summary>
        /// Stops the com plus component.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        public static bool StopComPlusComponent(string applicationName)
        {
            // Uses the same three-attempt loop as StartComPlusComponent, but it has no error code
            // that counts as success. Every exception is logged and retried until the attempts run
            // out.
            const int maxRetries = 3;
            int count = maxRetries; // at least try once

            do
            {
                ComPlusCatalogHelper helper = null;
                COMAdminCatalogObject package = null;
                COMAdminCatalog adminCatalog = null;

                try
                {
                    // Instantiate the COM Administration catalog objects (COM+)
                    helper = new ComPlusCatalogHelper();

                    // Find the requested application
                    package = helper.GetObject(applicationName);

                    if (package != null)
                    {
                        adminCatalog = helper.MasterCatalog;
                        // ShutdownApplication is called on the master catalog by name, so this
                        // depends on the application having been found in the Applications
                        // collection first.
                        adminCatalog.ShutdownApplication(applicationName);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Information, false);
                    }
                }
                finally
                {
                    package = null;
                    adminCatalog = null;
                    if (helper != null)
                    {
                        helper.Dispose();
                        helper = null;
                    }
                }

                System.Threading.Thread.Sleep(1000); // wait a second before retry
            } while (--count > 0);

            return false;
        }

        /// <summary>
        /// Sets the identity.
        /// </summary>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public static bool SetIdentity(string applicationName, string domain, string username, string password)
        {
            // Makes a single attempt with no retry. Any exception, or an application that cannot
            // be found, gives false.
            ComPlusCatalogHelper helper = null;
            COMAdminCatalogObject package = null;
            COMAdminCatalog adminCatalog = null;
            COMAdminCatalogCollection applicationCatalog = null;

            try
            {
                // Instantiate the COM Administration catalog objects (COM+)
                helper = new ComPlusCatalogHelper();

                // Find the requested application
                package = helper.GetObject(applicationName);

                if (package != null)
                {
                    adminCatalog = helper.MasterCatalog;
                    // The running application is shut down before its identity changes, so the
                    // next activation runs under the new account.
                    adminCatalog.ShutdownApplication(applicationName);

                    package.set_Value("Identity", string.Format("{0}\\{1}", domain, username));
                    package.set_Value("Password", password);

                    // The package object came from this Applications collection, so saving the
                    // collection writes the new Identity and Password values. Without SaveChanges
                    // the values stay only on the in-memory object.
                    applicationCatalog = helper.ApplicationCatalog;
                    applicationCatalog.SaveChanges();

                    return true;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Information, false);
                }
            }
            finally
            {
                applicationCatalog = null;
                package = null;
                adminCatalog = null;
                if (helper != null)
                {
                    helper.Dispose();
                    helper = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Helper for accessing the Master com administration catalog
        /// </summary>
        private sealed class ComPlusCatalogHelper : IDisposable
        {
            /// <summary>
            /// Stays null if the constructor failed before creating it, and then GetObject always
            /// returns null.
            /// </summary>
            private COMAdminCatalog _masterCatalog;
            /// <summary>
            /// Populated with the Applications collection of the local catalog, or null if Connect
            /// or GetCollection did not yield a collection.
            /// </summary>
            private COMAdminCatalogCollection _applicationCatalog;
            /// <summary>
            /// Holds the application object last returned by GetObject so that Dispose can release
            /// it.
            /// </summary>
            private COMAdminCatalogObject _package;
            /// <summary>
            /// Holds the COM object currently being examined. Leaving it set when an exception
            /// interrupts a step lets Dispose release it instead of leaking it.
            /// </summary>
            private object _tmp;

            /// <summary>
            /// Initializes a new instance of the <see cref="ComPlusCatalogHelper"/> class.
            /// </summary>
            internal ComPlusCatalogHelper()
            {
                // Errors are logged and swallowed, so construction always succeeds. A partly built
                // helper is detected later through the null checks in GetObject.
                try
                {
                    _masterCatalog = new COMAdminCatalog();

                    // Connect is given this machine's name. The object it returns is released at
                    // once, because only the connected state of the catalog is needed afterwards.
                    _tmp = _masterCatalog.Connect(System.Environment.MachineName);

                    if (_tmp != null)
                    {
                        Marshal.ReleaseComObject(_tmp);
                        _tmp = null;

                        _tmp = _masterCatalog.GetCollection("Applications");
                        // If GetCollection returns something other than a
                        // COMAdminCatalogCollection, _tmp keeps that object and Dispose releases
                        // it.
                        if (_tmp != null && _tmp is COMAdminCatalogCollection)
                        {
                            _applicationCatalog = _tmp as COMAdminCatalogCollection;
                            _tmp = null;

                            // Populate loads the collection's items from the catalog; Count and
                            // the indexer in GetObject read the items loaded here.
                            _applicationCatalog.Populate();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Information, false);
                    }
                }
            }

            /// <summary>
            /// Gets the application catalog.
            /// </summary>
            /// <value>The application catalog.</value>
            internal COMAdminCatalogCollection ApplicationCatalog
            {
                get
                {
                    return _applicationCatalog;
                }
            }

            /// <summary>
            /// Gets the master catalog.
            /// </summary>
            /// <value>The master catalog.</value>
            internal COMAdminCatalog MasterCatalog
            {
                get
                {
                    return _masterCatalog;
                }
            }

            /// <summary>
            /// Gets the object.
            /// </summary>
            /// <param name="applicationName">Name of the application.</param>
            internal COMAdminCatalogObject GetObject(string applicationName)
            {
                // Performs a linear, case-insensitive search on the application's Name and returns
                // the first match, or null if there is no match or an error occurs.
                if (_masterCatalog != null && _applicationCatalog != null)
                {
                    try
                    {
                        var count = _applicationCatalog.Count;
                        for (int index = 0; index != count; index++)
                        {
                            _tmp = _applicationCatalog[index]; // may receive null
                            if (_tmp != null)
                            {
                                if (_tmp is COMAdminCatalogObject)
                                {
                                    _package = (_tmp as COMAdminCatalogObject);
                                    // Because the name comparison is case-insensitive, "MyApp" and
                                    // "myapp" both match the same application.
                                    if (Functions.StringCompareIgnoreCase(_package.Name.ToString(), applicationName))
                                    {
                                        // hand over ref to _package, please not unset
                                        _tmp = null;
                                        // The returned object is still referenced by _package and
                                        // is released when the helper is disposed, so the caller
                                        // does not release it.
                                        return _package;
                                    }
                                    _package = null;
                                }
                                // Each non-matching item, whether or not it is a catalog object,
                                // is released in the same iteration, so only the match stays
                                // referenced.
                                Marshal.ReleaseComObject(_tmp);
                                _tmp = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Information, false);
                        }
                    }
                }

                return null;
            }

            #region IDisposable Members

            /// <summary>
            /// Releases the COM objects held by this instance.
            /// </summary>
            public void Dispose()
            {
                // Releases in order from the most recently obtained object to the catalog itself.
                // Nulling each field makes a second Dispose call do nothing.
                if (_tmp != null)
                {
                    Marshal.ReleaseComObject(_tmp);
                    _tmp = null;
                }

                if (_package != null)
                {
                    Marshal.ReleaseComObject(_package);
                    _package = null;
                }

                if (_applicationCatalog != null)
                {
                    Marshal.ReleaseComObject(_applicationCatalog);
                    _applicationCatalog = null;
                }

                if (_masterCatalog != null)
                {
                    Marshal.ReleaseComObject(_masterCatalog);
                    _masterCatalog = null;
                }
            }

            #endregion //IDisposable Members
        }
    }
}
