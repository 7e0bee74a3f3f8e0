using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Two values held together; both can be replaced after creation, so a pair used as a
    /// dictionary key must not be changed while it is stored.
    /// </summary>
    [ComVisible(false)]
    public interface IPair<F, S>
    {
        F First { get; set; }

        S Second { get; set; }
    }
}
