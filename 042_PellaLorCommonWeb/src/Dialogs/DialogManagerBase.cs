/*
 * Builds a lookup from a string key to a dialog instance by scanning the plugin assemblies found
 * under Configuration.PluginPaths. Each found type is created once. It is registered under its
 * module GUIDs, also under "userfilter" plus those GUIDs for user mail filter dialogs, or
 * otherwise under its Name. The map is built by the field initializer, so each manager instance
 * scans again when it is constructed.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO;
using static PellaLor.Common.IO.AssemblyInspector;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Plugins.Filters;

namespace PellaLor.Common.Web.Dialogs
{
    public abstract class DialogManagerBase<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors and Destructors

        protected DialogManagerBase()
        {
        }

        #endregion Constructors and Destructors

        #region Methods

        protected static Dictionary<String, BaseDialog<TREQUESTCONTEXT>> InitializeDialogHandlerMap()
        {
            Dictionary<String, BaseDialog<TREQUESTCONTEXT>> dialogHandlerMap = new Dictionary<String, BaseDialog<TREQUESTCONTEXT>>();
            String[] paths = Configuration.PluginPaths;

            foreach (AssemblyInformation assyInfo in AssemblyInspector.PerformSearch(paths, new[] {typeof (IDialog)}, "*.dll", false))
            {
                foreach (String typeName in assyInfo.TypeNames)
                {
                    BaseDialog<TREQUESTCONTEXT> basePlugin;
                    try
                    {
                        // In plugin case, it's better to try to instantiate with requestcontext generic parameter,
                        // in case the plugin is not requesthandler context independent.
                        basePlugin = AssemblyInspector.CreateGenericInstance<TREQUESTCONTEXT>(typeName, assyInfo.Filename, new object[0]) as BaseDialog<TREQUESTCONTEXT>;
                    }
                    catch
                    {
                        // Any failure of the generic attempt falls back to plain instantiation. An
                        // exception from this second attempt is not caught and leaves the method.
                        // A type that is not a BaseDialog<TREQUESTCONTEXT> yields null and is
                        // skipped below.
                        basePlugin = AssemblyInspector.CreateInstance(typeName, assyInfo.Filename, new object[0]) as BaseDialog<TREQUESTCONTEXT>;
                    }

                    if (basePlugin != null)
                    {
                        IPluginDialog pluginDialog = basePlugin as IPluginDialog;
                        if (pluginDialog != null)
                        {
                            foreach (Guid moduleGuid in pluginDialog.ModuleGuids)
                            {
                                // The key is built from ToByteArray, which orders the first three
                                // GUID fields little-endian. Lookups must therefore form keys the
                                // same way and in lower case, not from Guid.ToString.
                                String moduleGuidStr = Conversion.ConvertToHexString(moduleGuid.ToByteArray()).ToLowerInvariant();
                                // Dictionary.Add throws on a duplicate key. Two dialogs claiming
                                // the same GUID, or the same Name below, make the field
                                // initializer and so the manager's construction throw.
                                dialogHandlerMap.Add(moduleGuidStr, basePlugin);
                            }

                            if (pluginDialog is IUserMailFilterDialog)
                            {
                                foreach (Guid moduleGuid in pluginDialog.ModuleGuids)
                                {
                                    String moduleGuidStr = Conversion.ConvertToHexString(moduleGuid.ToByteArray()).ToLowerInvariant();
                                    dialogHandlerMap.Add("userfilter" + moduleGuidStr, basePlugin);
                                }
                            }
                        }
                        else
                        {
                            dialogHandlerMap.Add(basePlugin.Name, basePlugin);
                        }
                    }
                }
            }

            return dialogHandlerMap;
        }

        #endregion Methods

        #region Fields

        protected readonly Dictionary<String, BaseDialog<TREQUESTCONTEXT>> _dialogHandlerMap = InitializeDialogHandlerMap();

        #endregion Fields
    }
}
