using System;

namespace PellaLor.Common.Windows
{
    /// <summary>
    /// Marks a parameter of an action that may be given as a switch (/name:value, /name or /-name
    /// for a boolean) and otherwise takes its default value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class OptionalAttribute : Attribute
    {
        #region Private fields

        private readonly object _defaultValue;

        #endregion

        #region Constructors

        public OptionalAttribute(object defaultValue)
        {
            _defaultValue = defaultValue;
        }

        #endregion

        #region Properties

        public object DefaultValue
        {
            get
            {
                return _defaultValue;
            }
        }

        #endregion
    }
}
