/*
 * Resolves metadata tokens of this assembly's first module into runtime type and field handles.
 * The static constructor stores that module's handle once, before either resolving method can read
 * it.
 */
using System;

namespace Bootstrap.Metadata
{
    internal class ModuleTokens
    {
        //---FIELDS---
        internal static System.ModuleHandle moduleHandle;

        //---CONSTRUCTORS---
        public ModuleTokens()
        {
            RuntimeInit.Touch();
        }

        static ModuleTokens()
        {
            RuntimeInit.Touch();
            moduleHandle = typeof(ModuleTokens).Assembly.GetModules()[0].ModuleHandle;
        }

        //---METHODS---
        internal static System.RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            return moduleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        internal static System.RuntimeFieldHandle ResolveFieldHandle(int token)
        {
            return moduleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
        }
    }
}
