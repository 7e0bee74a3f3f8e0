using System;

namespace PellaLor.Common.Windows
{
    /// <summary>
    /// Marks a parameter of an action that must be given, by position, after the action name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class RequiredAttribute : Attribute
    {
    }
}
