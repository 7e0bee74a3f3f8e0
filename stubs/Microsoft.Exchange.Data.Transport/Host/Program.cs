// Stands in for the Exchange transport service (EdgeTransport), the host of the transport agents, and does its part and no
// more: it loads each agent factory that Install-TransportAgent names (assembly path and factory type), creates the agents,
// receives a mail read from a file over an SMTP session of the given kind (RCPT per recipient, end of headers, end of data
// to the receive agents), routes it (submitted, resolved and categorized message to the routing agents, with the forks and deferrals
// they ask for), and writes what the agents made of it: rejected commands, deleted or dropped recipients, the mails it
// delivers with their recipients, the agents' properties and the content.
//
//   ExchangeTransportHost.exe --agent <assembly> <factory type> [--agent ...] --mail <file> --from <address> --to <address>
//       [--to ...] [--remote-ip <address>] [--helo <name>] [--internal] [--authenticated] [--accepted-domain <domain>]
//       [--mailbox <address>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.Data.Transport.Smtp;

namespace Microsoft.Exchange.TransportHost
{
	internal static class Program
	{
		private const int MAX_DEFERRALS = 8;

		private static int Main(string[] args)
		{
			// an assembly loaded from a path finds what it references beside it (its load context on Windows; Mono
			// looks only in the host's folder)
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
			{
				foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic && !assembly.GlobalAssemblyCache).ToArray())
				{
					string file = Path.Combine(Path.GetDirectoryName(loaded.Location), new AssemblyName(e.Name).Name + ".dll");
					if (File.Exists(file))
						return Assembly.LoadFrom(file);
				}
				return null;
			};
			List<string[]> factories = new List<string[]>();
			List<string> recipients = new List<string>();
			AddressBook addressBook = new AddressBook();
			AcceptedDomainCollection acceptedDomains = new AcceptedDomainCollection();
			SmtpSession session = new SmtpSession {IsExternalConnection = true, AuthenticationSource = AuthenticationSource.Anonymous, LastExternalIPAddress = IPAddress.Loopback, HelloDomain = "localhost"};
			string mailFile = null, from = null;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--agent": factories.Add(new[] {args[++i], args[++i]}); break;
					case "--mail": mailFile = args[++i]; break;
					case "--from": from = args[++i]; break;
					case "--to": recipients.Add(args[++i]); break;
					case "--remote-ip": session.LastExternalIPAddress = IPAddress.Parse(args[++i]); break;
					case "--helo": session.HelloDomain = args[++i]; break;
					case "--internal": session.IsExternalConnection = false; break;
					case "--authenticated": session.AuthenticationSource = AuthenticationSource.Organization; break;
					case "--accepted-domain": acceptedDomains.Domains.Add(args[++i]); break;
					case "--mailbox": addressBook.Addresses.Add(new RoutingAddress(args[++i])); break;
					default:
						Console.Error.WriteLine("unknown argument " + args[i]);
						return 2;
				}
			}
			if (mailFile == null || from == null || recipients.Count == 0)
			{
				Console.Error.WriteLine("usage: ExchangeTransportHost.exe --agent <assembly> <factory type> ... --mail <file> --from <address> --to <address> ...");
				return 2;
			}

			SmtpServer server = new SmtpServer(addressBook, acceptedDomains);
			List<SmtpReceiveAgent> receiveAgents = new List<SmtpReceiveAgent>();
			List<RoutingAgent> routingAgents = new List<RoutingAgent>();
			foreach (string[] factory in factories)
			{
				object instance = Activator.CreateInstance(Assembly.LoadFrom(Path.GetFullPath(factory[0])).GetType(factory[1], true));
				object agent = instance is RoutingAgentFactory ? (object)((RoutingAgentFactory)instance).CreateAgent(server) : ((SmtpReceiveAgentFactory)instance).CreateAgent(server);
				Console.WriteLine("agent " + factory[1] + ": " + (agent == null ? "none" : agent.GetType().FullName));
				if (agent is RoutingAgent)
					routingAgents.Add((RoutingAgent)agent);
				else if (agent is SmtpReceiveAgent)
					receiveAgents.Add((SmtpReceiveAgent)agent);
			}

			// the SMTP session
			MailItem mailItem = new MailItem(new RoutingAddress(from), File.ReadAllBytes(mailFile));
			foreach (string recipient in recipients)
			{
				RcptCommandEventArgs rcpt = new RcptCommandEventArgs(session, mailItem, new RoutingAddress(recipient));
				ReceiveCommandEventSource command = new ReceiveCommandEventSource();
				foreach (SmtpReceiveAgent agent in receiveAgents)
					if (command.Rejection == null)
						agent.RaiseRcptCommand(command, rcpt);
				if (command.Rejection != null)
				{
					Console.WriteLine("RCPT TO:<" + recipient + "> " + command.Rejection);
					continue;
				}
				Console.WriteLine("RCPT TO:<" + recipient + "> 250 2.1.5 Recipient OK" + (rcpt.RecipientAddress.ToString() == recipient ? "" : " (routed to " + rcpt.RecipientAddress + ")"));
				mailItem.AddRecipient(rcpt.RecipientAddress, addressBook.Find(rcpt.RecipientAddress) != null ? DeliveryMethod.Mailbox : DeliveryMethod.Smtp);
			}
			if (mailItem.Recipients.Count == 0)
			{
				Console.WriteLine("DATA 503 5.5.1 No recipients");
				return 0;
			}
			ReceiveMessageEventSource message = new ReceiveMessageEventSource();
			foreach (SmtpReceiveAgent agent in receiveAgents)
				agent.RaiseEndOfHeaders(message, new EndOfHeadersEventArgs(session, mailItem));
			foreach (SmtpReceiveAgent agent in receiveAgents)
				if (message.Rejection == null)
					agent.RaiseEndOfData(message, new EndOfDataEventArgs(session, mailItem));
			if (message.Rejection != null)
			{
				Console.WriteLine("DATA " + message.Rejection);
				return 0;
			}
			Console.WriteLine("DATA 250 2.6.0 Queued mail for delivery");

			// the categorizer: each mail (and each fork of it) through the submitted, the resolved and the categorized message
			Queue<MailItem> queue = new Queue<MailItem>();
			queue.Enqueue(mailItem);
			while (queue.Count != 0)
			{
				MailItem item = queue.Dequeue();
				if (!Route(item, routingAgents, queue, (agent, source) => agent.RaiseSubmittedMessage((SubmittedMessageEventSource)source, new QueuedMessageEventArgs(item)), () => new SubmittedMessageEventSource(item))
				    || !Route(item, routingAgents, queue, (agent, source) => agent.RaiseResolvedMessage((ResolvedMessageEventSource)source, new QueuedMessageEventArgs(item)), () => new ResolvedMessageEventSource(item))
				    || !Route(item, routingAgents, queue, (agent, source) => agent.RaiseCategorizedMessage((CategorizedMessageEventSource)source, new QueuedMessageEventArgs(item)), () => new CategorizedMessageEventSource(item)))
					continue;
				if (item.Recipients.Count == 0)
				{
					Console.WriteLine("no recipients left");
					continue;
				}
				Console.WriteLine("delivered to " + string.Join(", ", item.Recipients.Select(recipient => recipient.Address.ToString())));
				foreach (KeyValuePair<string, object> property in item.Properties)
					Console.WriteLine("property " + property.Key + (property.Value is byte || property.Value is int || property.Value is string ? " = " + property.Value : ""));
				using (StreamReader content = new StreamReader(item.GetMimeReadStream()))
					Console.WriteLine(content.ReadToEnd());
				Console.WriteLine(".");
			}
			return 0;
		}

		/// <summary>Raises an event of the routing agents for a mail, again while they defer it; false where they deleted it.</summary>
		private static bool Route(MailItem item, List<RoutingAgent> agents, Queue<MailItem> queue, Action<RoutingAgent, QueuedMessageEventSource> raise, Func<QueuedMessageEventSource> newSource)
		{
			for (int deferrals = 0; deferrals <= MAX_DEFERRALS; deferrals++)
			{
				QueuedMessageEventSource source = newSource();
				foreach (RoutingAgent agent in agents)
					if (!source.Deleted)
						raise(agent, source);
				foreach (MailItem fork in source.Forks)
					queue.Enqueue(fork);
				foreach (EnvelopeRecipient dropped in source.DroppedRecipients)
					Console.WriteLine("dropped " + dropped.Address + ": " + dropped.Response);
				if (source.Deleted)
				{
					Console.WriteLine("deleted");
					return false;
				}
				if (source.DeferredBy == null)
					return true;
				Console.WriteLine("deferred");
			}
			return true;
		}
	}
}
