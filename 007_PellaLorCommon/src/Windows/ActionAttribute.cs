using System;

namespace PellaLor.Common.Windows
{
    /// <summary>
    /// Marks a method as an action; at most one per method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ActionAttribute : Attribute
    {
        #region Private fields

        private string _description = string.Empty;

        #endregion

        #region Constructors

        public ActionAttribute()
        {
         
        }

        #endregion

        #region Properties

        #region Description
        /// <summary>
        /// Returns only the field, which no code here assigns beyond its empty initial value.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }
        #endregion
        #endregion
    }
}
