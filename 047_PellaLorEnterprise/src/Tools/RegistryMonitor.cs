using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// Watches a registry key and raises RegChanged when its values (REG_CHANGE_NOTIFY_FILTER.Value) or its subkeys
	/// (REG_CHANGE_NOTIFY_FILTER.Key) change, for the cached configuration sections. The registry here has no change
	/// notification, so the key is compared with what it held, once a second.
	/// </summary>
	public class RegistryMonitor : IDisposable
	{
		private const int POLL_INTERVAL = 1000;

		private readonly RegistryKey _key;
		private Timer _timer;
		private string _lastState;

		public RegistryMonitor(RegistryKey key)
		{
			_key = key;
			RegChangeNotifyFilter = REG_CHANGE_NOTIFY_FILTER.Key | REG_CHANGE_NOTIFY_FILTER.Value;
		}

		/// <summary>
		/// Raised when the key changed.
		/// </summary>
		public event EventHandler RegChanged;

		/// <summary>
		/// Raised when the key cannot be read.
		/// </summary>
		public event ErrorEventHandler Error;

		/// <summary>
		/// What changes are reported.
		/// </summary>
		public REG_CHANGE_NOTIFY_FILTER RegChangeNotifyFilter { get; set; }

		public void Start()
		{
			if (_key == null || _timer != null)
			{
				return;
			}
			_lastState = ReadState();
			_timer = new Timer(Poll, null, POLL_INTERVAL, POLL_INTERVAL);
		}

		public void Stop()
		{
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private void Poll(object state)
		{
			try
			{
				string current = ReadState();
				if (current != _lastState)
				{
					_lastState = current;
					EventHandler handler = RegChanged;
					if (handler != null)
					{
						handler(this, EventArgs.Empty);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorEventHandler handler = Error;
				if (handler != null)
				{
					handler(this, new ErrorEventArgs(ex));
				}
			}
		}

		private string ReadState()
		{
			StringBuilder state = new StringBuilder();
			if ((RegChangeNotifyFilter & REG_CHANGE_NOTIFY_FILTER.Value) != 0)
			{
				foreach (string name in _key.GetValueNames())
				{
					object value = _key.GetValue(name);
					state.Append(name).Append('=').Append(value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value)).Append('\n');
				}
			}
			if ((RegChangeNotifyFilter & REG_CHANGE_NOTIFY_FILTER.Key) != 0)
			{
				foreach (string name in _key.GetSubKeyNames())
				{
					state.Append(name).Append('\n');
				}
			}
			return state.ToString();
		}
	}
}
