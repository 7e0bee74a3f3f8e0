using System;
using System.Collections.Generic;
using System.Reflection;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.IO;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators
{
    /// <summary>
    /// Manager of validators.
    /// </summary>
    internal sealed class ValidatorManager :
        ReferenceCounter
    {
        #region Inner Fields

        /// <summary>
        /// Reference to the singleton instance of the validator manager.
        /// </summary>
        private static volatile ValidatorManager _instance = null;

        /// <summary>
        /// Object used to synchronize access the validator manager instance.
        /// </summary>
        private static readonly object SyncObject = new object();

        /// <summary>
        /// Map of validator guids with their type and instance.
        /// </summary>
        private readonly Dictionary<Guid, Pair<Type, IValidator>> _validatorMap =
            new Dictionary<Guid, Pair<Type, IValidator>>();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        private ValidatorManager()
        {
            // Scans every type in this assembly that implements IValidator. An instance is built
            // here only to read its ValidatorGuid. The map keeps just the type, and the instance
            // is created later on first lookup.
            IValidator validator;
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (typeof(IValidator).IsAssignableFrom(type))
                {
                    // Failures are swallowed per type, so one validator that cannot be built or
                    // read does not stop the others from registering.
                    try
                    {
                        // Interfaces and abstract types also pass the IsAssignableFrom check.
                        // GetValidator returns null for any type it cannot instantiate, so those
                        // types are skipped here.
                        validator = GetValidator(type);
                        if (validator != null)
                        {
                            // The first type found for a guid wins and later types with the same
                            // guid are ignored. Validator guids must therefore be unique across
                            // the assembly, or one validator silently disappears.
                            if (!_validatorMap.ContainsKey(validator.ValidatorGuid))
                            {
                                _validatorMap.Add(
                                    validator.ValidatorGuid,
                                    new Pair<Type, IValidator>(validator.GetType()));
                            }
                            validator = null;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the singleton instance of the current validator manager.
        /// </summary>
        internal static ValidatorManager Current
        {
            get
            {
                ValidatorManager result;
                // Creation and reference counting share the lock that DisposeReference uses, so
                // the singleton is never handed out while it is being cleared.
                lock (SyncObject)
                {
                    // The first caller gets a freshly built manager, and every later caller adds a
                    // reference. Each value read from Current is meant to be disposed exactly
                    // once, as the using block in the dialog does.
                    if (_instance == null)
                    {
                        _instance = new ValidatorManager();
                    }
                    else
                    {
                        _instance.AddReference();
                    }
                    result = _instance;
                }
                return result;
            }
        }

        #endregion

        #region Dispose/finalize pattern

        /// <summary>
        /// Called when reference counter becomes zero.
        /// </summary>
        /// <param name="disposing">Indicates whether or not the object is disposing</param>
        protected override void DisposeReference(bool disposing)
        {
            // The singleton is cleared only on an explicit dispose. The next read of Current
            // builds a new manager and rescans the assembly.
            if (disposing)
            {
                lock (SyncObject)
                {
                    _instance = null;
                }
            }
        }

        #endregion

        #region Inner Methods

        /// <summary>
        /// Gets the types of all known validators.
        /// </summary>
        /// <returns>The list of validator type.</returns>
        internal List<Type> GetAllValidatorTypes()
        {
            // Returns a new list so callers can iterate without holding the lock. The order
            // follows dictionary enumeration and is not sorted.
            List<Type> result = new List<Type>();
            lock (SyncObject)
            {
                foreach (Pair<Type, IValidator> pair in
                    _validatorMap.Values)
                {
                    result.Add(pair.First);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the validator of the specified type.
        /// </summary>
        /// <param name="validatorType">Type of the validator.</param>
        /// <returns>Instance of the specified validator type if found, otherwise null.</returns>
        internal IValidator GetValidator(Type validatorType)
        {
            // Creates a new instance on every call; nothing here is cached. Any exception from
            // construction becomes null.
            try
            {
                // Trying to create instance of the current type
                // and if it fails then we assume, that the specified type 
                // has derived from IValidator, but still it is abstract,
                // so we just ignore it.
                return AssemblyInspector.CreateInstance(validatorType) as IValidator;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Gets the validator instance with the specified guid if such validator exists.
        /// </summary>
        /// <param name="validatorGuid">The unique identifier of the validator.</param>
        /// <returns>Instance of the validator of null.</returns>
        internal IValidator GetValidator(Guid validatorGuid)
        {
            IValidator result = null;
            Pair<Type, IValidator> validatorInfo;
            lock (SyncObject)
            {
                // An unknown guid returns null. On the first request the instance is created and
                // stored in the map entry. If creation fails, Second stays null and creation is
                // tried again on the next request.
                if (_validatorMap.TryGetValue(validatorGuid, out validatorInfo))
                {
                    if (validatorInfo.Second == null)
                    {
                        IValidator validator = GetValidator(validatorInfo.First);
                        if (validator != null)
                        {
                            validatorInfo.Second = validator;
                        }
                    }
                    result = validatorInfo.Second;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the validators one by one based on their unique identifier.
        /// </summary>
        /// <param name="creditcardValidatorGuids">The list of creditcard validator guids</param>
        /// <param name="socialSecurityNumberValidatorsGuids">The list of social security number validator guids.</param>
        /// <returns>The list of ordered validators.</returns>
        internal List<IValidator> GetValidators(
            List<Guid> creditcardValidatorGuids,
            List<Guid> socialSecurityNumberValidatorsGuids)
        {
            List<IValidator> result = new List<IValidator>();

            // Credit card validators come first, then the social security number ones, each in the
            // order of its guid list. Both lists are read under one lock, and the nested
            // GetValidator locks again, which C# allows on the same thread.
            lock (SyncObject)
            {
                GetValidators(
                    creditcardValidatorGuids,
                    result);
                GetValidators(
                    socialSecurityNumberValidatorsGuids,
                    result);
            }
            return result;
        }

        /// <summary>
        /// Gets the validators one by one based on their unique identifier.
        /// </summary>
        /// <param name="validatorGuidList">The list of validator guids</param>
        /// <param name="validatorList">The target list of validators.</param>
        private void GetValidators(
            List<Guid> validatorGuidList,
            List<IValidator> validatorList)
        {
            IValidator validator;
            // Guids that resolve to no validator are skipped without error, so the result can be
            // shorter than the input. A null guid list throws.
            foreach (Guid guid in validatorGuidList)
            {
                validator = GetValidator(guid);
                if (validator != null)
                {
                    validatorList.Add(validator);
                }
            }
        }

        /// <summary>
        /// Builds the parser list based on the specified validator list.
        /// </summary>
        /// <param name="validatorList">List of validators.</param>
        /// <returns>Parser of the specified validators.</returns>
        internal ValidatorParserCollection BuildParserCollection(
            List<IValidator> validatorList)
        {
            int count = validatorList.Count;
            // An empty validator list gives null, not an empty collection, so callers must handle
            // null. The parsers keep the order of the validators.
            if (count > 0)
            {
                List<IValidatorParser> list =
                    new List<IValidatorParser>(count);
                foreach (IValidator validator in validatorList)
                {
                    list.Add(validator.Parser);
                }
                return new ValidatorParserCollection(list);
            }
            return null;
        }

        #endregion
    }
}
