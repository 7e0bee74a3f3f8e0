#region

using System;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;

#endregion

namespace PellaLor.SMTP.Diagnostics
{
  /// <summary>
  /// Provides the performance counters of the mail filter plugins and the server uptime.
  /// </summary>
  internal sealed class SMTPPerformanceMonitor : ISingleton, IDisposable
  {
    #region Creator Methods

    /// <summary>
    /// Constructor.
    /// </summary>
    private SMTPPerformanceMonitor()
    {
      SingletonDisposer.Current.Register(this);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Initializes and loads performance counters to use.
    /// </summary>
    public void Initialize()
    {
      _stopWatch = new StopWatch();
      _stopWatch.Start();

      if (false)
      {
        // create XX performance counters per each mail filter plugin +1 for unknown
        var filters = new System.Collections.Generic.List<IPair<Guid, string>>();

        foreach (var pluginGuid in PluginManager.Current.PluginOrder)
        {
          var instance = PluginManager.Current.NewMailFilterInstance(pluginGuid);
          if (instance is IMailFilter)
          {
            filters.Add(new Pair<Guid, string>(pluginGuid, instance.GetModuleFullName(2057)));
          }
          PluginManager.Current.ReleaseInstanceOf(instance);
        }
        _performanceCounters = new SMTPPerformanceCounterContainer(filters);
        _performanceCounters.Enabled = false;
      }
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the server uptime in seconds.
    /// </summary>
    /// <returns>Returns the server uptime in seconds</returns>
    public Double ServerUpTime
    {
      get { return ((Double) _stopWatch.Duration(StopWatch.DurationTypeEnum.Nanoseconds)) / 1000000000d; }
    }

    /// <summary>
    /// Gets the container of performance counters.
    /// </summary>
    public PerformanceCounterContainer PerformanceCounters
    {
      get { return _performanceCounters; }
    }

    #endregion

    #region ISingleton Members
    /// <summary>
    /// Gets the disposition strategy that should be used with this singleton. Refer to documentation of 
    /// the PellaLor.Common.Datatypes.SingletonDisposeStrategyEnum enum to get a more detailed description
    /// the supported disposition strategies.
    /// </summary>
    /// <returns>Returns the disposition strategy.</returns>
    public SingletonDisposeStrategyEnum DisposeStrategy
    {
      get { return SingletonDisposeStrategyEnum.DisposeOnShutdown; }
    }
    /// <summary>
    /// Static constructor.
    /// </summary>
    static SMTPPerformanceMonitor()
    {
      _instance = new SMTPPerformanceMonitor();
    }
    /// <summary>
    /// Gets the instance of this singleton.
    /// </summary>
    /// <returns>Returns the instance of this singleton</returns>
    public static SMTPPerformanceMonitor Current
    {
      get { return _instance; }
    }
    #endregion

    #region ExDisposable Members
    /// <summary>
    /// Deconstructor.
    /// </summary>
    ~SMTPPerformanceMonitor()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region ExDisposable Methods
    private void Dispose(bool disposing)
    {
      if ((_performanceCounters != null))
      {
        _performanceCounters.Dispose();
        _performanceCounters = null;

        _instance = null;
      }
    }
    #endregion ExDisposable

    #region Fields
    private static SMTPPerformanceMonitor _instance = null;
    private StopWatch _stopWatch = null;
    // the counters of the totals and the queues, off until the engine's settings turn them on (the filters' own, which
    // Initialize would list, are not)
    private SMTPPerformanceCounterContainer _performanceCounters = new SMTPPerformanceCounterContainer(null);
    #endregion
  }
}
