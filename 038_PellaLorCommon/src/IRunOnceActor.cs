using System.Runtime.InteropServices;

namespace PellaLor.Common
{
    /// <summary>
    /// An object (settings, data provider) that takes part in a numbered run-once step of the
    /// product's update, changing its own stored data.
    /// </summary>
    [ComVisible(false)]
    public interface IRunOnceActor
    {
        /// <summary>
        /// Performs the action of the given run-once step, if this object has one.
        /// </summary>
        /// <param name="runOnceNumber">The number of the run-once step.</param>
        /// <param name="data">Data the step hands to the action, or null.</param>
        /// <returns>True if the object changed and must be stored again.</returns>
        bool PerformRunOnceAction(int runOnceNumber, object data);
    }
}
