using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using PellaLor.Common.Net.Mail;
using PellaLor.Enterprise.Processing;
using Xunit;

namespace PellaLor.Tests.Engine
{
	/// <summary>
	/// The engine's retry queue (044 MailProcessorRetryQueue): a mail to retry is kept in an
	/// obscured work file until its retry time, handed to the processing when it is due, and
	/// read back from its file by a queue started later (after a restart of the service).
	/// </summary>
	[Collection("Process state")]
	public class RetryQueueTests : IDisposable
	{
		private sealed class TestRetryQueue : MailProcessorRetryQueue
		{
			private readonly string _path;
			public readonly List<RetryQueueItem> Retried = new List<RetryQueueItem>();
			public readonly ManualResetEvent RetriedEvent = new ManualResetEvent(false);

			public TestRetryQueue(string path)
			{
				_path = path;
			}

			protected override string RetryQueuePath
			{
				get { return _path; }
			}

			protected override void ProcessQueueObject(ref RetryQueueItem item)
			{
				lock (Retried)
				{
					Retried.Add(item);
				}
				RetriedEvent.Set();
			}
		}

		private readonly string _folder = Path.Combine(Path.GetTempPath(), "retry-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			try
			{
				Directory.Delete(_folder, true);
			}
			catch (IOException)
			{
			}
		}

		private static PellaLor.Common.Net.Mail.Mail CreateMail(string subject)
		{
			return new PellaLor.Common.Net.Mail.Mail(Encoding.ASCII.GetBytes("From: a@example.test\r\nTo: b@example.test\r\nSubject: " + subject + "\r\n\r\nbody\r\n"));
		}

		[Fact]
		public void ADueMailIsRetriedAndAQueueStartedLaterReadsItBackFromItsObscuredFile()
		{
			const string subject = "RetryMeLaterPlease";

			using (TestRetryQueue queue = new TestRetryQueue(_folder))
			{
				queue.InitializeQueue();
				MailProcessorRetryQueue.RetryQueueItem item = new MailProcessorRetryQueue.RetryQueueItem(DateTime.Now.AddMilliseconds(300), "a@example.test", CreateMail(subject));
				item.Recipients.Add("b@example.test");
				queue.Enqueue(item);

				// kept in a work file that does not show the mail as plain text
				string file = Assert.Single(Directory.GetFiles(_folder, "*.wrk"));
				Assert.DoesNotContain(subject, Encoding.ASCII.GetString(File.ReadAllBytes(file)));

				Assert.True(queue.RetriedEvent.WaitOne(TimeSpan.FromSeconds(20)));
				Assert.Same(item, Assert.Single(queue.Retried));
				queue.StopQueue();
			}

			// a queue started later finds the mail in its file, due, with its envelope
			using (TestRetryQueue restarted = new TestRetryQueue(_folder))
			{
				restarted.InitializeQueue();
				Assert.True(restarted.RetriedEvent.WaitOne(TimeSpan.FromSeconds(20)));
				MailProcessorRetryQueue.RetryQueueItem read = Assert.Single(restarted.Retried);
				Assert.Equal("a@example.test", read.Sender);
				Assert.Equal(new[] { "b@example.test" }, read.Recipients);
				Assert.Equal(subject, read.Mail.Subject);
				restarted.StopQueue();
			}
		}
	}
}
