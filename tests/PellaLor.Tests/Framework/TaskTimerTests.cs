using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Threading;
using Xunit;

namespace PellaLor.Tests.Framework
{
	/// <summary>
	/// The task timer that the services schedule their jobs on (a monthly statistics mail, a weekly
	/// compacting): it waits for the first task of its list, also one due a month from now, and
	/// writes an error to the program's exception log only when a pass of its worker fails.
	/// </summary>
	[Collection("Process state")]
	public class TaskTimerTests
	{
		private sealed class ErrorLines : List<string>, ILogger
		{
			public void LogData(string line) { lock (this) { Add(line); } }
			public void Dispose() { }
		}

		private sealed class ProgramExceptionLog : ExceptionLog
		{
			public ProgramExceptionLog() { SetSettings(new ExceptionLogSettings { Enabled = true, LogType = DiagnosticsLogTypeEnum.adFile, LogLevel = ExceptionLevelEnum.Medium }); }
			public ErrorLines Lines { get { return (ErrorLines)DataLogger; } }
			protected override ILogger InitializeDataLogger() { return new ErrorLines(); }
		}

		[Fact]
		public void ATaskAMonthAheadIsWaitedForWithoutErrors()
		{
			ErrorLines errors;
			using (ProgramExceptionLog log = new ProgramExceptionLog())
			{
				errors = log.Lines;
				TaskItem task = new TaskItem(DateTime.UtcNow.AddDays(31), delegate { });
				TaskTimer.Current.AddTaskItem(task);
				try
				{
					Thread.Sleep(500);
				}
				finally
				{
					TaskTimer.Current.RemoveTaskItem(task);
					task.Dispose();
				}
			}
			Assert.DoesNotContain(errors, error => error.Contains("TaskTimer ::"));
		}

		[Fact]
		public void AValueSetInATimeoutCacheIsRemovedAndDisposedOnTheTimerWhenItsTimeIsUp()
		{
			using (TimeoutDictionaryCache<string, MemoryStream> cache = new TimeoutDictionaryCache<string, MemoryStream>(1))
			{
				MemoryStream value = new MemoryStream();
				cache["settings"] = value;
				Assert.True(SpinWait.SpinUntil(() => !cache.ContainsKey("settings"), 10000));
				Assert.False(value.CanRead);
			}
		}
	}
}
