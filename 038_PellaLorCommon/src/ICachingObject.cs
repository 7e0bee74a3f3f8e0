namespace PellaLor.Common
{
    /// <summary>
    /// An object that keeps cached data and can be asked to drop it, e.g. after its settings or the
    /// data it caches changed elsewhere.
    /// </summary>
    public interface ICachingObject
    {
        /// <summary>
        /// Request the object to clear any cached data.
        /// </summary>
        void ClearCache();
    }
}
