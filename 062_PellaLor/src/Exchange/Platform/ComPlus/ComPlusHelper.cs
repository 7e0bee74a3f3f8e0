/*
 * Registers and unregisters COM+ components by running the framework's RegSvcs.exe through a
 * hidden WScript.Shell process, and sets the run-as identity of a COM+ application through the
 * COM+ admin catalog. Both registration methods go through RunRegSvcs, which checks the file and
 * the COM+ system application, finds the framework folder and waits for the tool's exit code.
 * SetIdentity uses the private ComPlusCatalogHelper, which connects to the local catalog and loads
 * its Applications collection when constructed. The helper finds one application by name and
 * releases every COM object it holds when disposed, so it must be disposed only after SaveChanges.
 */
namespace PellaLor.Exchange.Platform.ComPlus {
    using System;
    using System.IO;
    using System.ServiceProcess;
    using Microsoft.COM.ComAdmin;
    using PellaLor.Common;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.IO;
    using PellaLor.Common.Platform;
    using PellaLor.Common.Platform.NETFramework;
    using PellaLor.Common.Platform.Service;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public static class ComPlusHelper {
        /// <summary>
        /// The COMSysApp service is started only when OSInfoEx reports a product type matching
        /// "Small business" under Functions.StringCompareIgnoreCase, or when the OS is Windows
        /// 2003; the result of ServiceHelper.StartService is then returned. On any other system
        /// this returns true without touching the service.
        /// </summary>
        public static bool EnsureCOMPlusSystemRunning() {
            bool isSmallBusinesType = Functions.StringCompareIgnoreCase(OSInfoEx.GetOperatingProductType(), "Small business");
            bool isWin2003 = OSInfoEx.GetOperatingSystemType() == OperatingSystemVersionEnum.Windows2003;

            if (isSmallBusinesType == false) {
                if (isWin2003 == false) {
                    return true;
                }
            }

            return ServiceHelper.StartService("COMSysApp");
        }

        public static bool RegisterComPlusComponent(string filepath) {
            return RunRegSvcs(filepath, string.Empty);
        }

        public static bool UnRegisterComPlusComponent(string filepath) {
            return RunRegSvcs(filepath, "/u");
        }

        /// <summary>
        /// A missing file returns true without running anything. A failed COM+ check or an empty
        /// framework path throws instead of returning false, so callers must handle exceptions as
        /// well as a false result, which means RegSvcs ran and exited non-zero.
        /// </summary>
        private static bool RunRegSvcs(string filepath, string parameters) {
            if (FileHelper.FileExists(filepath) == true) {
                if (EnsureCOMPlusSystemRunning() == true) {
                    string frameworkPath = FrameWorkHelper.GetFrameworkPath(FrameWorkHelper.SolutionFrameworkType, true, false, false);
                    if (string.IsNullOrEmpty(frameworkPath) == false) {
                        // With framework folder F and file C:\x\a.dll, unregistering builds
                        // F\RegSvcs.exe /u "C:\x\a.dll"; registering drops the switch and its
                        // trailing space, giving F\RegSvcs.exe "C:\x\a.dll".
                        string command = string.Format("{0} {1}\"{2}\"", System.IO.Path.Combine(frameworkPath, "RegSvcs.exe"), (string.IsNullOrEmpty(parameters) == false ? parameters + " " : string.Empty), filepath);
                        // WScript.Shell Run with window style 0 and wait set to true blocks until
                        // RegSvcs exits and returns its exit code; only 0 is success.
                        Type t = Type.GetTypeFromProgID("WScript.Shell");
                        Object shell = Activator.CreateInstance(t);
                        return Convert.ToInt32(t.InvokeMember("Run", System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { command, 0, true })) == 0;
                    }

                    throw new Exception("Failed to acquire framework 4.0 path");
                }

                throw new Exception("COM+ system not functioning properly");
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the named application was found, shut down and saved. A missing
        /// application returns false, and any exception also yields false after being logged when
        /// ExceptionLog is enabled.
        /// </summary>
        public static bool SetIdentity(string applicationName, string domain, string username, string password) {
            ComPlusCatalogHelper comPlusCatalogHelper = null;
            COMAdminCatalogObject package = null;
            COMAdminCatalog masterCatalog = null;
            COMAdminCatalogCollection applicationCatalog = null;
            try {
                comPlusCatalogHelper = new ComPlusCatalogHelper();
                package = comPlusCatalogHelper.GetObject(applicationName);
                if (package != null) {
                    masterCatalog = comPlusCatalogHelper.MasterCatalog;
                    masterCatalog.ShutdownApplication(applicationName);
                    package["Identity"] = string.Format(@"{0}\{1}", domain, username);
                    package["Password"] = password;
                    // The package came from this Applications collection, so saving the collection
                    // writes Identity (domain "CORP" and user "svc" give CORP\svc) and Password
                    // back to the catalog.
                    applicationCatalog = comPlusCatalogHelper.ApplicationCatalog;
                    applicationCatalog.SaveChanges();
                    return true;
                }
            } catch (Exception ex) {
                if (ExceptionLog.Enabled == true) {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important, false);
                }
            } finally {
                // The locals are only cleared here; the package and both catalogs belong to the
                // helper, and its Dispose releases them.
                applicationCatalog = null;
                package = null;
                masterCatalog = null;
                if (comPlusCatalogHelper != null) {
                    comPlusCatalogHelper.Dispose();
                    comPlusCatalogHelper = null;
                }
            }
            return false;
        }
        [ComVisible(false)]
        private sealed class ComPlusCatalogHelper : IDisposable {
            private COMAdminCatalog _masterCatalog = null;
            private COMAdminCatalogCollection _applicationCatalog = null;
            private COMAdminCatalogObject _package = null;
            /// <summary>
            /// Holds a fetched COM object until it is classified, so Dispose can release it if an
            /// exception or a type mismatch leaves it set.
            /// </summary>
            private object _tmp = null;

            /// <summary>
            /// Failures are logged and swallowed, leaving fields null, so GetObject later returns
            /// null and the caller sees the application as not found.
            /// </summary>
            internal ComPlusCatalogHelper() {
                try {
                    _masterCatalog = new COMAdminCatalogClass();
                    _tmp = _masterCatalog.Connect(Environment.MachineName);
                    if (_tmp != null) {
                        // The object Connect returns serves only as a non-null check and is
                        // released at once.
                        Marshal.ReleaseComObject(_tmp);
                        _tmp = null;
                        _tmp = _masterCatalog.GetCollection("Applications");
                        if (_tmp != null) {
                            if (_tmp is COMAdminCatalogCollection) {
                                _applicationCatalog = _tmp as COMAdminCatalogCollection;
                                _tmp = null;
                                _applicationCatalog.Populate();
                            }
                        }
                    }
                } catch (Exception ex) {
                    if (ExceptionLog.Enabled == true) {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Important, false);
                    }
                }
            }

            internal COMAdminCatalogCollection ApplicationCatalog {
                get {
                    return _applicationCatalog;
                }
            }

            internal COMAdminCatalog MasterCatalog {
                get {
                    return _masterCatalog;
                }
            }

            /// <summary>
            /// Returns the first item by index whose Name matches under
            /// Functions.StringCompareIgnoreCase, releasing each non-matching item at once. The
            /// match stays in _package and is released by Dispose, so the returned reference is
            /// valid only until then. Returns null on no match, failed construction or a logged
            /// exception.
            /// </summary>
            internal COMAdminCatalogObject GetObject(string applicationName) {
                if (_masterCatalog != null) {
                    if (_applicationCatalog != null) {
                        try {
                            int appCount = _applicationCatalog.Count;
                            for (int i = 0; i != appCount; i++) {
                                _tmp = _applicationCatalog[i];
                                if (_tmp != null) {
                                    if (_tmp is COMAdminCatalogObject) {
                                        _package = _tmp as COMAdminCatalogObject;
                                        if (Functions.StringCompareIgnoreCase(_package.Name.ToString(), applicationName) == true) {
                                            // Cleared without releasing, because the same object
                                            // is now held in _package and returned.
                                            _tmp = null;
                                            return _package;
                                        } else {
                                            _package = null;
                                        }
                                    }
                                    Marshal.ReleaseComObject(_tmp);
                                    _tmp = null;
                                }
                            }
                        } catch (Exception ex) {
                            if (ExceptionLog.Enabled == true) {
                                ExceptionLog.Publish(ex, ExceptionLevelEnum.Important, false);
                            }
                        }
                    }
                }
                return null;
            }

            #region Dispose
            /// <summary>
            /// Releases in reverse order of acquisition and nulls each field, so a second call
            /// releases nothing.
            /// </summary>
            public void Dispose() {
                if (_tmp != null) {
                    Marshal.ReleaseComObject(_tmp);
                    _tmp = null;
                }
                if (_package != null) {
                    Marshal.ReleaseComObject(_package);
                    _package = null;
                }
                if (_applicationCatalog != null) {
                    Marshal.ReleaseComObject(_applicationCatalog);
                    _applicationCatalog = null;
                }
                if (_masterCatalog != null) {
                    Marshal.ReleaseComObject(_masterCatalog);
                    _masterCatalog = null;
                }
            }
            #endregion
        }
    }
}
