/*
 * Exposes, through one static property, the assembly that contains this class, captured once when
 * the class is first used.
 */
using System.Reflection;

namespace PellaLor.Common.Resources
{
    public static class ResourceInfo
    {
        private static readonly System.Reflection.Assembly _commonResourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();

        #region Public Properties

        public static Assembly ResourceAssembly
        {
            get { return _commonResourceAssembly; }
        }

        #endregion // Public Properties
    }
}
