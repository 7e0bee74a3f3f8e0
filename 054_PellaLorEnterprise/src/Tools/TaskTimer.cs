/*
 * Schedules a callback on a one-shot System.Threading.Timer. Start computes the delay for the
 * chosen recurrence (a fixed interval, the next daily time, or the next matching weekday at the
 * set hour and minute) and then creates the timer. When it fires, TimedOut runs the handler and
 * then either schedules the next run (AutoReset) or stops. Changing Recurrence, Hour or Minute
 * while a timer exists restarts it with a new delay. Start, Stop and Dispose share one lock, and
 * after Dispose the timer is never recreated.
 */
using System;
using System.Threading;

namespace PellaLor.Enterprise.Tools
{
	public class TaskTimer : IDisposable
	{
		private TriggerRecurrence _recurrence;
		private bool _autoReset = true;
		private System.Threading.Timer _timer;
		private System.Threading.TimerCallback _handler;
		/// <summary>
		/// With FIRE_EVERY these form the interval; otherwise they are the time of day to fire.
		/// </summary>
		private int _hour, _minute;                
		private object _syncObject = new object();
		private bool _disposed;

		public enum TriggerRecurrence
		{
			FIRE_ONCE,
			FIRE_EVERY,
			MONDAY,TUESDAY,WEDNESDAY,THURSDAY,FRIDAY,SATURDAY,SUNDAY,
			// The name the Exchange connector gives the next time of day (which it starts again each day).
			Daily = FIRE_ONCE
		};

		public TaskTimer()
		{
		}

		public TaskTimer(TriggerRecurrence recurrence, int hour, int minute, bool autoReset)
		{
			AutoReset = autoReset;
			Recurrence = recurrence;
			Hour = hour;
			Minute = minute;
		}

		/// <summary>
		/// The finalizer falls back to Dispose so an undisposed instance still stops its timer.
		/// </summary>
		~TaskTimer()
		{
			if (!_disposed)
			{
				Dispose();
			}
		}

		public bool AutoReset
		{
			get { return _autoReset; }
			set { _autoReset = value; }
		}

		public TriggerRecurrence Recurrence
		{
			get { return _recurrence; }
			set
			{
				_recurrence = value;
				// Restarts only while a timer exists, so setting properties before Start schedules
				// nothing.
				if (_timer != null) { Start(); }
			}
		}

		public TimerCallback Handler
		{
			get { return _handler; }
			set { _handler = value; }
		}

		public int Hour
		{
			get { return _hour; }
			set
			{
				if (_hour >= 0 && _hour <= 23)
				{					
					_hour = value;
					if (_timer != null) { Start(); }
				}
				else
				{
					throw new ArgumentException("Hour must be between 0 and 23");
				}
			}
		}

		public int Minute
		{
			get { return _minute; }
			set
			{
				if (_minute >= 0 && _minute <= 59)
				{
					_minute = value;
					if (_timer != null) { Start(); }
				}
				else
				{
					throw new ArgumentException("Minute must be between 0 and 59");
				}
			}
		}

		public void Start()
		{
            lock (_syncObject)
			{
				if (!_disposed)
				{
					double timeOut;

					// Stop takes the same lock again, which Monitor allows on the owning thread;
					// the old timer is disposed before its replacement is created.
					if (_timer != null) Stop();
					timeOut = CalculateTimeOut();
					// A period of -1 makes the timer fire once; repeat runs come from TimedOut
					// calling Start again.
					_timer = new System.Threading.Timer(state => TimedOut(state, null), null, Convert.ToInt64(timeOut), -1);
				}
			}
		}

		public void Stop()
		{
            lock (_syncObject)
			{
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}
		}

		private double CalculateTimeOut()
		{
			double timeOut = 0;

			// A disposed instance gets a fixed one-minute delay.
			if (_disposed) { return 60 * 1000; }

			do
			{
				DateTime now = DateTime.Now;
				switch (_recurrence)
				{
					case TriggerRecurrence.FIRE_EVERY:
						// Hour and minute act as an interval here, so 1 and 30 give 5,400,000 ms.
						timeOut = _hour * 3600 * 1000 + _minute * 60 * 1000;
						break;
					case TriggerRecurrence.FIRE_ONCE:
					{
						DateTime triggeredTime = new DateTime(now.Year, now.Month, now.Day, _hour, _minute, 0);
						TimeSpan time;

						if (triggeredTime > now)
							time = triggeredTime - now;
						else
							time = triggeredTime.AddHours(24) - now;

						// Adds 2 s past the target. At 10:30:00 with 08:00 set, the target moves
						// to tomorrow: 21 h 30 min gives 77,400,000 + 2,000 = 77,402,000 ms.
						timeOut = time.Hours * 3600 * 1000 + time.Minutes * 60 * 1000 + time.Seconds * 1000 + 2000;
						DateTime newCheck = DateTime.Now;
						newCheck = newCheck.AddMilliseconds(timeOut);
						// If now plus the delay does not land on the set hour and minute, the
						// delay is discarded as -1 and the loop retries.
						if (newCheck.Hour != _hour || newCheck.Minute != _minute) timeOut = -1;
						break;
					}
					default:
						#region map recurrence from enumeration to int
						int recurrenceValue = 0;
						switch (_recurrence)
						{
							case TriggerRecurrence.SUNDAY:
								recurrenceValue = 0;
								break;
							case TriggerRecurrence.MONDAY:
								recurrenceValue = 1;
								break;
							case TriggerRecurrence.TUESDAY:
								recurrenceValue = 2;
								break;
							case TriggerRecurrence.WEDNESDAY:
								recurrenceValue = 3;
								break;
							case TriggerRecurrence.THURSDAY:
								recurrenceValue = 4;
								break;
							case TriggerRecurrence.FRIDAY:
								recurrenceValue = 5;
								break;
							case TriggerRecurrence.SATURDAY:
								recurrenceValue = 6;
								break;
						}
						#endregion

						#region convert now weekday enmumeration to int
						int nowValue = 0;
						switch (now.DayOfWeek)
						{
							case DayOfWeek.Sunday:
								nowValue = 0;
								break;
							case DayOfWeek.Monday:
								nowValue = 1;
								break;
							case DayOfWeek.Tuesday:
								nowValue = 2;
								break;
							case DayOfWeek.Wednesday:
								nowValue = 3;
								break;
							case DayOfWeek.Thursday:
								nowValue = 4;
								break;
							case DayOfWeek.Friday:
								nowValue = 5;
								break;
							case DayOfWeek.Saturday:
								nowValue = 6;
								break;
						}
						#endregion

						#region 2D array 
						short arrayValue = 0;
						// Fills days[i,j] = (j - i + 7) % 7, the number of days from weekday i to
						// weekday j with Sunday as 0; each row starts one lower than the one
						// before.
						short[,] days = new short[7,7];
						for (short i = 0; i < 7; i++)
						{
							for (short j = 0; j < 7; j++)
							{
								days[i,j] = arrayValue;
								if (++arrayValue == 7)
								{
									arrayValue = 0;
								}
							}
							if (--arrayValue == -1)
							{
								arrayValue = 6;
							}
						}
						#endregion

						// For example, now Wednesday (3) and target Monday (1) gives 5 days ahead.
						short fireValue = days[nowValue, recurrenceValue];
						// Same weekday with the hour already reached moves 7 days ahead.
						if (fireValue == 0 && now.Hour >= _hour)
							fireValue += 7;

						DateTime triggered = new DateTime(now.Year, now.Month, now.Day, _hour, _minute, 0).AddDays(fireValue);
						TimeSpan span;
						// A trigger that is past or within the next minute is pushed back by 24
						// hours.
						if (triggered > now.AddMinutes(1))
							span = triggered - now;
						else
							span = triggered.AddHours(24) - now;

						// Unlike FIRE_ONCE, whole days are counted and no extra 2 s is added.
						timeOut = span.Days * 86400 * 1000 + span.Hours * 3600 * 1000 + span.Minutes * 60 * 1000 + span.Seconds * 1000;
						break;

				}
				// A non-positive delay makes this thread sleep 10 s before recomputing, while
				// Start still holds the lock.
				if (timeOut <= 0)
					Thread.Sleep(10000);
			} while (timeOut <= 0);

			return timeOut;
		}

		private void TimedOut(object state, System.Timers.ElapsedEventArgs e)
		{
			// A null handler or a disposed instance ends the schedule without restarting.
			if (_handler != null && !_disposed)
			{
				_handler(state);           
				if (AutoReset) Start();
				else Stop();
			}
		}

		public void Dispose()
		{
            lock (_syncObject)
			{
				if (!_disposed)
				{
					// The flag is set before stopping, so Start refuses to create a timer from
					// then on.
					_disposed = true;
					Stop();
				}
			}
		}
	}
}
