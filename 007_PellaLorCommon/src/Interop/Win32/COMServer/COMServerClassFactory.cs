using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Interop.Win32.COMServer
{
    /// <summary>
    /// The class factory of an out-of-process COM server: the class ID of the objects it creates for the server's
    /// clients.
    /// </summary>
    [ComVisible(false)]
    public abstract class COMServerClassFactory<TObject, TClassFactory>
        where TObject : class
        where TClassFactory : class
    {
        private readonly Guid _classID;

        protected COMServerClassFactory(string classID)
        {
            _classID = new Guid(classID);
        }

        public Guid ClassID
        {
            get { return _classID; }
        }
    }
}
