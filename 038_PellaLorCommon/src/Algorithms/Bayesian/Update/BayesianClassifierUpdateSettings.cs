using System;
using System.Runtime.Serialization;
using PellaLor.Common.Update;

namespace PellaLor.Common.Algorithms.Bayesian.Update
{
    /// <summary>
    /// Update settings of a Bayesian classifier database (e.g. the stock filter's "Stock.bin"):
    /// the update server offers the database as a file of that name, and the update puts it in
    /// place for <see cref="BayesianClassifierManager"/>. The installed version is the last-seen
    /// number of the update the database came from.
    /// </summary>
    [Serializable]
    public abstract class BayesianClassifierUpdateSettings : ProductUpdateSetting
    {
        protected BayesianClassifierUpdateSettings()
        {
        }

        protected BayesianClassifierUpdateSettings(BayesianClassifierUpdateSettings clone)
            : base(clone)
        {
        }

        /// <summary>
        /// For the serialization constructors of the derived settings; the fields are those of a
        /// new instance.
        /// </summary>
        protected BayesianClassifierUpdateSettings(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// The file name of the database, which the classifier manager and the update server name
        /// it by.
        /// </summary>
        protected abstract string BayesianClassifierIdentifier { get; }

        /// <summary>
        /// A new database is taken into use by the filters without a restart.
        /// </summary>
        public override ProductUpdateTypeEnum UpdateType
        {
            get { return ProductUpdateTypeEnum.Product; }
        }

        /// <summary>
        /// The last-seen number of the installed database; 0 while none is installed.
        /// </summary>
        public override long ProductVersionNumber
        {
            get { return BayesianClassifierManager.GetDatabaseLastSeenNumber(BayesianClassifierIdentifier); }
        }

        public override ProductUpdateEngine CreateProductUpdateEngine()
        {
            return new BayesianClassifierUpdateEngine(BayesianClassifierIdentifier);
        }
    }
}
