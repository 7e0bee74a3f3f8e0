using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Web.Administration.Client
{
  /// <summary>
  /// Factory for creating objects that will issue calls to the server-side instance of PellaLor Administration.
  /// </summary>
  [ComVisible(false)]
  public abstract class ClientAdministrationFactory<TAdminInteraction> : ISingleton
  {
    /// <summary>
    /// Protected static since we want this instance to be shared across sub classes
    /// </summary>
    protected static TAdminInteraction _instance;

    /// <summary>
    /// Static delegate used to recreate the interaction object on demand.
    /// </summary>
    protected static Func<TAdminInteraction> _recreateInteractionObjectDelegate;

    /// <summary>
    /// Gets the current interaction object, that will communicate seamlessly with remote or local administration instance
    /// </summary>
    protected abstract TAdminInteraction InteractionObject { get; }

    /// <summary>
    /// Recreates the interaction object.
    /// Any references gathered from the old instance to the now-obsolete interaction object, will have to be renewed.
    /// I.e. you will have to retrieve a new instance by calling the static Current-property.
    /// </summary>
    protected abstract TAdminInteraction RecreateInteractionObjectInternal();

    /// <summary>
    /// Constructor performing initialization
    /// </summary>
    protected ClientAdministrationFactory()
      : this(true)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    protected ClientAdministrationFactory(bool performInitialization)
    {
      // Passing false lets a subclass finish setting its own state first and then call Initialize,
      // because InteractionObject is virtual and would otherwise run before the subclass
      // constructor.
      if (performInitialization) Initialize();
    }

    /// <summary>
    /// Called from the constructor. 
    /// </summary>
    protected void Initialize()
    {
      // The static fields are shared by every factory with the same TAdminInteraction, so the most
      // recently initialized subclass wins.
      ClientAdministrationFactory<TAdminInteraction>._instance = InteractionObject;
      ClientAdministrationFactory<TAdminInteraction>._recreateInteractionObjectDelegate = RecreateInteractionObjectInternal;
    }

    /// <summary>
    /// Gets the current interaction instance, that will communicate seamlessly with remote or local administration instance.
    /// </summary>
    public static TAdminInteraction Current
    {
      get {return _instance;}
    }

    /// <summary>
    /// Recreates the interaction object. 
    /// It is called on unexpected exceptions caused by broken stream/communication-errors.
    /// </summary>
    public static void RecreateInteractionObject()
    {
      // This throws if no factory has been initialized yet, because the delegate is still null.
      ClientAdministrationFactory<TAdminInteraction>._instance = ClientAdministrationFactory<TAdminInteraction>._recreateInteractionObjectDelegate();
    }

    /// <summary>
    /// DisposeStrategy
    /// </summary>
    public SingletonDisposeStrategyEnum DisposeStrategy
    {
      get { return SingletonDisposeStrategyEnum.SelfMaintained; }
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
      // Only the instance is cleared, and the delegate stays, so RecreateInteractionObject can
      // still rebuild the instance after Dispose.
      ClientAdministrationFactory<TAdminInteraction>._instance = default(TAdminInteraction);
      GC.SuppressFinalize(this);
    }
  }
}
