namespace PellaLor.Common
{
    /// <summary>
    /// A type that makes copies of itself, typed as T.
    /// </summary>
    /// <typeparam name="T">The type of the copy.</typeparam>
    public interface ICloneable<T>
    {
        /// <summary>
        /// Creates a copy of the instance.
        /// </summary>
        T Clone();
    }
}
