// Stands in for the Server Extension Objects of IIS (SEO): the event manager whose source types (the SMTP service's
// among them) hold event sources and their bindings to sinks. No IIS SMTP service is installed here, so the manager
// holds no source type, and so no binding.
using System.Collections;
using System.Collections.Generic;

namespace SEO
{
	public interface IEventIsCacheable
	{
		void IsCacheable();
	}

	public interface IEventBinding
	{
		object ID { get; }
		string DisplayName { get; set; }
		string SinkClass { get; set; }
		void Save();
	}

	public interface IEventBindings : IEnumerable
	{
		int Count { get; }
		IEventBinding Add(string strBinding);
		void Remove(ref object pvarDesiredBinding);
	}

	public interface IEventBindingManager
	{
		IEventBindings get_Bindings(string pszEventType);
	}

	public interface IEventSource
	{
		object ID { get; }
		string DisplayName { get; }
		object GetBindingManager();
	}

	public interface IEventSources : IEnumerable
	{
		int Count { get; }
	}

	public interface IEventSourceType
	{
		string ID { get; }
		IEventSources Sources { get; }
	}

	public interface IEventSourceTypes : IEnumerable
	{
		int Count { get; }
	}

	public interface IEventManager
	{
		IEventSourceTypes SourceTypes { get; }
	}

	internal class EventSourceTypes : IEventSourceTypes
	{
		private readonly List<IEventSourceType> _types = new List<IEventSourceType>();

		public int Count
		{
			get { return _types.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return _types.GetEnumerator();
		}
	}

	/// <summary>The event manager of this machine, which knows no source type (no IIS SMTP service is installed).</summary>
	public class CEventManagerClass : IEventManager
	{
		private readonly IEventSourceTypes _sourceTypes = new EventSourceTypes();

		public IEventSourceTypes SourceTypes
		{
			get { return _sourceTypes; }
		}
	}
}
