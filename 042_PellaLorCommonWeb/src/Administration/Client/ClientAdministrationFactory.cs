using System;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Web.Administration.Client 
{
    /// <summary>
    /// Abstract class for administration interaction factory classes.
    /// </summary>
    /// <typeparam name="TAdminInteraction">The type of the administration interaction.</typeparam>
    public abstract class ClientAdministrationFactory<TAdminInteraction>: ISingleton
    {
        #region Instance

        /// <summary>
        /// Our static singleton instance
        /// </summary>
        protected static TAdminInteraction _instance;

        /// <summary>
        /// Our static value storing then delegate method used in the <see cref="RecreateInteractionObject"/> method for performing a runtime method
        /// call when the interaction object needs to be recreated.
        /// </summary>
        protected static Func<TAdminInteraction> _recreateInteractionObjectDelegate;


        /// <summary>
        /// Abstract work property that is used to retrieve the concrete administration interaction object. The returned instance must not be null.
        /// </summary>
        protected abstract TAdminInteraction InteractionObject { get; }

        /// <summary>
        /// Internal work function for recreating the interaction object.
        /// </summary>
        /// <returns>Newly created instance of the interaction object <typeparamref name="TAdminInteraction"/>.</returns>
        protected abstract TAdminInteraction RecreateInteractionObjectInternal();

        #endregion

        #region Initialization

        /// <summary>
        /// Protected default constructor performing initialization.
        /// </summary>
        protected ClientAdministrationFactory ()
            :this(true)
        {
        }

        /// <summary>
        /// Protected default constructor; allows to select if initialization should be performed.
        /// </summary>
        /// <param name="performInitialization">Determines if initialization should be performed.</param>
        protected ClientAdministrationFactory (bool performInitialization)
        {
            // Passing false lets a subclass finish its own setup before calling Initialize itself,
            // because InteractionObject and RecreateInteractionObjectInternal are virtual and
            // would otherwise run before the subclass constructor body.
            if (performInitialization) {
                Initialize ();
            }
        }

        /// <summary>
        /// Initializes the factory. The performed operations assume the administration factory singleton to be empty.
        /// </summary>
        protected void Initialize ()
        {
            // The static fields are shared by every instance of one closed generic type, so
            // constructing a second factory of the same type overwrites the singleton and its
            // recreate delegate.
            _instance = InteractionObject;
            // The delegate captures this factory instance, so the static recreate path keeps it
            // reachable and uses its state.
            _recreateInteractionObjectDelegate = RecreateInteractionObjectInternal;
        }

        #endregion

        #region Concrete instance

        /// <summary>
        /// Static public property that provides access to the singleton instance.
        /// </summary>
        public static TAdminInteraction Current 
        {
            get 
            {
                // Stays at the default value (null for reference types) until a factory has been
                // constructed with initialization, and again after Dispose.
                return _instance;
            }
        }

        /// <summary>
        /// Public method that can be used to recreate the administration interaction object when a reconnect to the IPC
        /// object needs to be performed.
        /// </summary>
        public static void RecreateInteractionObject ()
        {
       	    // Throws a NullReferenceException if no factory of this type has run Initialize,
       	    // because the delegate is then still null.
       	    _instance = _recreateInteractionObjectDelegate();
        }

        #endregion

        #region ISingleton

        #region Singleton Implementation

        /// <summary>
        /// Returns the DisposeStrategy used when cleaning up the singleton instance.
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.Dispose;
            }
        }

        /// <summary>
        /// Dispose of the singleton instance.
        /// </summary>
        public void Dispose ()
        {
            // Only the instance is cleared; the recreate delegate survives, so
            // RecreateInteractionObject can still repopulate Current after disposal.
            _instance = default(TAdminInteraction);
            // The class has no finalizer, so this call only keeps the usual dispose pattern.
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #endregion
    }
}
