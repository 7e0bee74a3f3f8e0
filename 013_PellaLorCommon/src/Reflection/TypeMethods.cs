/*
 * Declares a generic delegate for parameterless methods that return an R.
 */
using System.Reflection.Emit;

namespace PellaLor.Common.Reflection
{
    public delegate R RetvalNoParamDelegate<R>();
}
