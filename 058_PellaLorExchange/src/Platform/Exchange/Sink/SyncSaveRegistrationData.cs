namespace PellaLor.Exchange.Platform.Exchange.Sink {
    /// <summary>
    /// Registration data of a synchronous save sink
    /// </summary>
    internal struct SyncSaveRegistrationData {
        /// <summary>
        /// Name of the sink
        /// </summary>
        internal readonly string Name;

        /// <summary>
        /// COM ProgID of the sink
        /// </summary>
        internal readonly string COMProgID;

        /// <summary>
        /// Creates the registration data of a sink
        /// </summary>
        /// <param name="name">The name of the sink</param>
        /// <param name="progId">The COM ProgID of the sink</param>
        internal SyncSaveRegistrationData(string name, string progId) {
            // Both fields are readonly, so the registration data is fixed once this constructor
            // has run.
            Name = name;
            // The ProgID is stored exactly as passed. No check or trimming is done here, so
            // callers must supply the exact registered identifier.
            COMProgID = progId;
        }
    }
}
