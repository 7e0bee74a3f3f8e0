/*
 * Builds, as a disposable singleton, the performance counter container for the loaded mail
 * filters, and tracks the time since initialization. The constructor registers the instance with
 * SingletonDisposer. Initialize starts the stopwatch and collects an ID and a direction-prefixed
 * name for each filter plugin that has an information provider. It hands that list to the
 * subclass's CreatePerformanceCounterContainer and leaves the result disabled. ServerUpTime and
 * PerformanceCounters depend on Initialize having run.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;

namespace PellaLor.Enterprise.Diagnostics
{
    internal abstract class EnterprisePerformanceMonitor : ExDisposable, ISingleton
    {
        private PerformanceCounterContainer _performanceCounters;
        private StopWatch _stopWatch;
        
        
        public void Initialize()
        {
            this._stopWatch = new StopWatch();
            this._stopWatch.Start();
            
            List<IPair<Guid, string>> filterInfo = new List<IPair<Guid, string>>();
            
            // Each filter is created only to read its provider and is released afterwards, whether
            // or not it had one. Filters without a provider are left out of the list.
            foreach (Guid current in PluginManager.Current.PluginOrder)
            {
                IMailFilter filter = PluginManager.Current.NewMailFilterInstance(current);
                
                if (filter != null)
                {
                    MailFilterInformationProviderBase provider = filter.InformationProvider;
                    
                    if (provider != null)
                    {
                        string directionString = string.Empty;
                        
                        // Any direction other than these three leaves the prefix empty, so the
                        // label is just the module name; an inbound filter gets "Inbound " in
                        // front of it.
                        switch (provider.SupportedMailDirection)
                        {
                            case Common.Plugin.v1.MailDirectionEnum.Inbound:
                                directionString = "Inbound ";
                                break;
                            
                            case Common.Plugin.v1.MailDirectionEnum.Internal:
                                directionString = "Internal ";
                                break;
                            
                            case Common.Plugin.v1.MailDirectionEnum.Outbound:
                                directionString = "Outbound ";
                                break;
                        }
                                            
                        filterInfo.Add(new Pair<Guid, string>(current, directionString + filter.GetModuleFullName(2057)));
                    }
                    
                    PluginManager.Current.ReleaseInstanceOf(filter);
                }
            }

            this._performanceCounters = this.CreatePerformanceCounterContainer(filterInfo);
            // Counters start disabled; enabling them is left to callers of PerformanceCounters.
            this._performanceCounters.Enabled = false;
        }

        protected abstract PerformanceCounterContainer CreatePerformanceCounterContainer(List<IPair<Guid, string>> filterInfo);
        
        /// <summary>
        /// Registration happens on construction, so an instance is handed to the disposer even if
        /// Initialize never runs. Dispose copes with the missing container.
        /// </summary>
        protected EnterprisePerformanceMonitor()
        {
            SingletonDisposer.Current.Register(this);
        }
        
        public double ServerUpTime
        {
            get
            {
                // Converts nanoseconds to seconds: 2,500,000,000 ns gives 2.5. Throws
                // NullReferenceException if Initialize hasn't run, because _stopWatch is then
                // null.
                return this._stopWatch.Duration(StopWatch.DurationTypeEnum.Nanoseconds) / 1000000000.0;
            }
        }
        
        public PerformanceCounterContainer PerformanceCounters
        {
            get { return _performanceCounters; }
        }

        protected override void Dispose(bool disposing)
        {
            if (this._performanceCounters != null)
            {
                this._performanceCounters.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                this._performanceCounters = null;
            }
        }
        
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.Last;
            }
        }
    }
}
