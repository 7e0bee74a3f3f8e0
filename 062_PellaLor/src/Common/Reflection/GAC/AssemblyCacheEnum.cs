/*
 * Lists the assemblies in the global assembly cache through the native fusion interfaces that
 * Utils exposes. The constructor can parse a display name into a filter, then opens the native
 * enumerator. Each GetNextAssembly call returns one full display name, and the method returns null
 * once the cache is exhausted. After that, the done flag keeps it returning null without touching
 * the native enumerator. A failing HRESULT from any step becomes an exception through
 * Marshal.ThrowExceptionForHR.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PellaLor.Common.Reflection.GAC
{
    /// <summary>
    /// assembly enumerator class.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class AssemblyCacheEnum
    {
        // interface handle to the IAssemblyEnum
        private readonly IAssemblyEnum m_AssemblyEnum;

        // enumerating done flag
        private bool done = false;

        public AssemblyCacheEnum(string assemblyName)
        {
            // create the assembly name object
            IAssemblyName fusionAssemblyName = null;
            int hr = 0;

            // A null name leaves fusionAssemblyName null for CreateAssemblyEnum.
            // AssemblyCacheEnumEx passes null in order to walk the whole cache.
            if (assemblyName != null)
                hr = Utils.CreateAssemblyNameObject(out fusionAssemblyName, assemblyName, CreateAssemblyNameObjectFlags.CANOF_PARSE_DISPLAY_NAME, IntPtr.Zero);

            // create the enumerator
            if (hr >= 0)
            {
                // This runs only if name parsing did not fail. A negative hr from either step is
                // thrown just below.
                hr = Utils.CreateAssemblyEnum(out m_AssemblyEnum, IntPtr.Zero,
                        fusionAssemblyName, AssemblyCacheFlags.GAC, IntPtr.Zero);
            }
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        public string GetNextAssembly()
        {
            int hr = 0;
            IAssemblyName asmName = null;

            if (done)
            {
                return null;
            }

            // A non-negative hr together with a null name marks the end of the enumeration.
            hr = m_AssemblyEnum.GetNextAssembly(IntPtr.Zero, out asmName, 0);
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            if (asmName != null)
            {
                return GetFullName(asmName);
            }
            else
            {
                // set "done" flag if we hit the end of the enumeration
                done = true;
            }

            return null;
        }

        static private string GetFullName(IAssemblyName fusionAsmName)
        {
            StringBuilder sbBuffer = new StringBuilder(1024);
            // The builder capacity and bufferSize are both 1024, so the native call is told the
            // builder's real size.
            int bufferSize = 1024;
            // The flags add version, culture, public key token, processor architecture and
            // retargetable information to the display name.
            int hr = fusionAsmName.GetDisplayName(sbBuffer, ref bufferSize, (int)(ASM_DISPLAY_FLAGS.ASM_DISPLAYF_VERSION | ASM_DISPLAY_FLAGS.ASM_DISPLAYF_CULTURE | ASM_DISPLAY_FLAGS.ASM_DISPLAYF_PUBLIC_KEY_TOKEN | ASM_DISPLAY_FLAGS.ASM_DISPLAYF_PROCESSORARCHITECTURE | ASM_DISPLAY_FLAGS.ASM_DISPLAYF_RETARGET));
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            return sbBuffer.ToString();
        }
    }
}
