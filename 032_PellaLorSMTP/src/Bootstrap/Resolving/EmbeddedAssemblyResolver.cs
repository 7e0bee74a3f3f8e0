/*
 * Loads assemblies the runtime cannot find from manifest resources of its own assembly. Register
 * adds one instance's handler to the current AppDomain's AssemblyResolve event, and a static flag
 * keeps this to once per process. When the handler fires, it derives a resource name from the
 * requested short name, reads that resource into memory and loads it as an assembly. It then
 * caches the assembly by short name in a per-instance table, which answers later requests. The
 * static constructor makes the same key-token comparison as the other bootstrap types and loops
 * without end on a mismatch.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using Bootstrap.Metadata;

namespace Bootstrap.Resolving
{
    // Resolves assemblies that are embedded as manifest resources of this
    // assembly. The handler is added to the AppDomain.AssemblyResolve event,
    // which is fired when the normal binder fails to resolve an assembly.

    internal class EmbeddedAssemblyResolver
    {
        //---FIELDS---
        private Hashtable loadedAssemblies = null;
        /// <summary>
        /// Set by the first Register call, so later calls return without adding a second handler.
        /// </summary>
        private static bool registered;

        //---CONSTRUCTORS---
        public EmbeddedAssemblyResolver()
        {
            RuntimeInit.Touch();
            AppDomain domain = AppDomain.CurrentDomain;
            domain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
        }

        static EmbeddedAssemblyResolver()
        {
            string token = Convert.ToBase64String(typeof(EmbeddedAssemblyResolver).Assembly.GetName().GetPublicKeyToken());
            if (eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.eHiMp4DL8(token, "eDSqUBFF1l") != "pnoN8nyqUcGct/3yhMCaPru3GTTowNZb5LG9oRMjt80=")
            {
                while (true)
                {
                    eViSJiNx9KChZRRPBD.eqXmHMg8VVPy3nYeAo.ce4DmfsmSrOT856tDgfrkMb();
                }
            }
        }

        //---METHODS---
        internal static void Register()
        {
            if (!registered)
            {
                registered = true;
                // Set up assembly resolving mechanism
                new EmbeddedAssemblyResolver();
            }
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The table is created on the first resolve request, not in the constructor.
            if (loadedAssemblies == null)
            {
                loadedAssemblies = new Hashtable();
            }

            // Only a short name that is not yet cached is looked up in the resources. Any
            // exception while reading or loading is swallowed, so the cache lookup below then
            // finds nothing and null is returned.
            if (loadedAssemblies[GetShortName(args.Name.Trim())] == null)
            {
                // Resolve the assembly from resource if one is available
                try
                {
                    // Read the assembly from resource
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] data = Encoding.Unicode.GetBytes(GetShortName(args.Name.Trim()));
                    string resourceName = "b0494a1f-4bd3-" + Convert.ToBase64String(md5.ComputeHash(data));
                    Stream stream =
                        typeof(ModuleTokens).Assembly.GetManifestResourceStream(resourceName);
                    if (stream != null)
                    {
                        try
                        {
                            BinaryReader reader = new BinaryReader(stream);
                            reader.BaseStream.Position = 0;
                            // The buffer is sized to the whole stream, so the assembly is read in
                            // a single call.
                            byte[] array = new byte[(int)stream.Length];
                            reader.Read(array, 0, array.Length);
                            reader.Close();
                            // Load the assembly from the content read
                            // into the byte array
                            Assembly ret = Assembly.Load(array);
                            // The key is the loaded assembly's own short name, not the requested
                            // one. Hashtable.Add throws if that key is already present, and the
                            // surrounding catch absorbs it.
                            loadedAssemblies.Add(GetShortName(ret.FullName.Trim()), ret);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }

            string assemblyName = "";
            string trimedName = "";
            Assembly assembly = null;

            try
            {
                assemblyName = args.Name.Trim();
                trimedName = GetShortName(assemblyName);
                if (loadedAssemblies[trimedName] != null)
                {
                    assembly = (Assembly)loadedAssemblies[trimedName];
                }
            }
            catch
            {
            }
            // Null tells the runtime that this handler could not supply the assembly.
            return assembly;
        }

        private string GetShortName(string name)
        {
            string mn = name.Trim();
            int i0 = mn.IndexOf(',');
            if (i0 >= 0)
            {
                mn = mn.Substring(0, i0);
            }
            return mn;
        }
    }
}
