// Stands in for System.Management.Automation.Runspaces (Windows PowerShell): the configuration with the Exchange Management
// Shell's snap-in, local and remote (WSMan) runspaces, pipelines, commands and their parameters. The commands are answered by
// ExchangeManagementShell (see there). Only the members the product calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
	public class PSSnapInException : RuntimeException
	{
		public PSSnapInException(string message) : base(message) { }
	}

	/// <summary>The snap-ins a local runspace loads; the Exchange Management Shell's (Microsoft.Exchange.Management.PowerShell.*) are the ones installed.</summary>
	public class RunspaceConfiguration
	{
		private readonly List<PSSnapInInfo> _snapIns = new List<PSSnapInInfo>();

		protected RunspaceConfiguration()
		{
		}

		public static RunspaceConfiguration Create()
		{
			return new RunspaceConfiguration();
		}

		public PSSnapInInfo AddPSSnapIn(string name, out PSSnapInException warning)
		{
			warning = null;
			if (name == null || !name.StartsWith("Microsoft.Exchange.Management.PowerShell.", StringComparison.OrdinalIgnoreCase))
				throw new PSArgumentException("The Windows PowerShell snap-in '" + name + "' is not installed on this computer.");
			PSSnapInInfo snapIn = new PSSnapInInfo(name);
			_snapIns.Add(snapIn);
			return snapIn;
		}
	}

	public enum AuthenticationMechanism
	{
		Default = 0,
		Basic = 1,
		Negotiate = 2,
		NegotiateWithImplicitCredential = 3,
		Credssp = 4,
		Digest = 5,
		Kerberos = 6,
	}

	public abstract class RunspaceConnectionInfo
	{
		public abstract PSCredential Credential { get; set; }

		public abstract AuthenticationMechanism AuthenticationMechanism { get; set; }
	}

	/// <summary>A remote shell (the Exchange server's /powershell site).</summary>
	public sealed class WSManConnectionInfo : RunspaceConnectionInfo
	{
		private readonly Uri _connectionUri;
		private readonly string _shellUri;
		private PSCredential _credential;
		private AuthenticationMechanism _authenticationMechanism;

		public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
		{
			if (uri == null) throw new ArgumentNullException("uri");
			_connectionUri = uri;
			_shellUri = shellUri;
			_credential = credential;
		}

		public Uri ConnectionUri { get { return _connectionUri; } }

		public string ShellUri { get { return _shellUri; } }

		public override PSCredential Credential { get { return _credential; } set { _credential = value; } }

		public override AuthenticationMechanism AuthenticationMechanism { get { return _authenticationMechanism; } set { _authenticationMechanism = value; } }
	}

	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace()
		{
			return new Runspace(null);
		}

		public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
		{
			if (runspaceConfiguration == null) throw new ArgumentNullException("runspaceConfiguration");
			return new Runspace(null);
		}

		public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo)
		{
			if (connectionInfo == null) throw new ArgumentNullException("connectionInfo");
			return new Runspace(connectionInfo);
		}
	}

	public class InvalidRunspaceStateException : RuntimeException
	{
		public InvalidRunspaceStateException(string message) : base(message) { }
	}

	/// <summary>A local runspace, or a remote one (opening it writes the session to the journal).</summary>
	public class Runspace : IDisposable
	{
		private readonly RunspaceConnectionInfo _connectionInfo;
		private bool _opened;

		internal Runspace(RunspaceConnectionInfo connectionInfo)
		{
			_connectionInfo = connectionInfo;
		}

		public RunspaceConnectionInfo ConnectionInfo { get { return _connectionInfo; } }

		public void Open()
		{
			WSManConnectionInfo remote = _connectionInfo as WSManConnectionInfo;
			if (remote != null)
			{
				if (remote.Credential == null)
					throw new PSArgumentException("Connecting to remote server " + remote.ConnectionUri.Host + " failed: no credential.");
				ExchangeManagementShell.Remark("Connect " + remote.ConnectionUri + " " + remote.AuthenticationMechanism + " " + remote.Credential.UserName);
			}
			_opened = true;
		}

		public void Close()
		{
			_opened = false;
		}

		public Pipeline CreatePipeline()
		{
			return new Pipeline(this);
		}

		public Pipeline CreatePipeline(string command)
		{
			Pipeline pipeline = new Pipeline(this);
			pipeline.Commands.Add(command);
			return pipeline;
		}

		public void Dispose()
		{
			Close();
		}

		internal void EnsureOpened()
		{
			if (!_opened)
				throw new InvalidRunspaceStateException("The runspace is not opened.");
		}

		/// <summary>Runs the commands in turn: a command's errors go to errors, a command that is no cmdlet throws.</summary>
		internal static Collection<PSObject> Run(IEnumerable<Command> commands, IList<ErrorRecord> errors)
		{
			Collection<PSObject> results = new Collection<PSObject>();
			foreach (Command command in commands)
			{
				List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
				foreach (CommandParameter parameter in command.Parameters)
					parameters.Add(new KeyValuePair<string, object>(parameter.Name, parameter.Value));
				results = ExchangeManagementShell.Invoke(command.CommandText, parameters, errors);
			}
			return results;
		}
	}

	public class PipelineReader<T>
	{
		private readonly Queue<T> _items;

		internal PipelineReader(IEnumerable<T> items)
		{
			_items = new Queue<T>(items);
		}

		public int Count { get { return _items.Count; } }

		public Collection<T> ReadToEnd()
		{
			Collection<T> all = new Collection<T>();
			while (_items.Count != 0)
				all.Add(_items.Dequeue());
			return all;
		}
	}

	public class Pipeline : IDisposable
	{
		private readonly Runspace _runspace;
		private readonly CommandCollection _commands = new CommandCollection();
		private PipelineReader<object> _error = new PipelineReader<object>(new object[0]);

		internal Pipeline(Runspace runspace)
		{
			_runspace = runspace;
		}

		public CommandCollection Commands { get { return _commands; } }

		public PipelineReader<object> Error { get { return _error; } }

		public Runspace Runspace { get { return _runspace; } }

		public Collection<PSObject> Invoke()
		{
			_runspace.EnsureOpened();
			List<ErrorRecord> errors = new List<ErrorRecord>();
			Collection<PSObject> results = Runspace.Run(_commands, errors);
			_error = new PipelineReader<object>(errors.ConvertAll(e => (object)e));
			return results;
		}

		public void Stop()
		{
		}

		public void Dispose()
		{
		}
	}

	public sealed class CommandCollection : Collection<Command>
	{
		public void Add(string command)
		{
			Add(new Command(command));
		}
	}

	public sealed class Command
	{
		private readonly string _commandText;
		private readonly CommandParameterCollection _parameters = new CommandParameterCollection();

		public Command(string command)
		{
			if (string.IsNullOrEmpty(command)) throw new ArgumentNullException("command");
			_commandText = command;
		}

		public string CommandText { get { return _commandText; } }

		public CommandParameterCollection Parameters { get { return _parameters; } }

		public override string ToString()
		{
			return _commandText;
		}
	}

	public sealed class CommandParameter
	{
		private readonly string _name;
		private readonly object _value;

		public CommandParameter(string name)
			: this(name, null)
		{
		}

		public CommandParameter(string name, object value)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
			_name = name.TrimStart('-');
			_value = value;
		}

		public string Name { get { return _name; } }

		public object Value { get { return _value; } }
	}

	public sealed class CommandParameterCollection : Collection<CommandParameter>
	{
		public void Add(string name)
		{
			Add(new CommandParameter(name));
		}

		public void Add(string name, object value)
		{
			Add(new CommandParameter(name, value));
		}
	}
}
