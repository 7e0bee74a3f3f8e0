/*
 * Class factory for the antivirus COM object, registered under the same class ID used by the
 * server's default constructor and by the object's Guid attribute.
 */
using System.Runtime.InteropServices;
using PellaLor.Common.Interop.Win32.COMServer;

namespace PellaLor.Common.Core.Antivirus.COM
{
    [ComVisible(false)]
    public sealed class AntivirusCOMServerClassFactory :
        COMServerClassFactory<AntivirusCOMServerObject, AntivirusCOMServerClassFactory>
    {
        internal AntivirusCOMServerClassFactory() : base("12E27B42-17C9-43B9-B143-1AD721DE8CC7")
        {
        }
    }
}
