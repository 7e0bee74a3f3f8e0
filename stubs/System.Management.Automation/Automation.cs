// Stands in for the types of System.Management.Automation (Windows PowerShell) that the product uses: PowerShell, PSCommand,
// RunspaceInvoke, PSObject and its properties, PSCredential, PSSnapInInfo, the error record and exceptions. Their commands
// are answered by ExchangeManagementShell (see there). Only the members the product calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Security;

namespace System.Management.Automation
{
	/// <summary>An object in a shell's results: the properties of one object of the organization.</summary>
	public class PSObject
	{
		private readonly PSMemberInfoCollection<PSPropertyInfo> _properties = new PSMemberInfoCollection<PSPropertyInfo>();

		public PSObject()
		{
		}

		internal PSObject(IDictionary<string, object> properties)
		{
			foreach (KeyValuePair<string, object> property in properties)
				_properties.Add(new PSNoteProperty(property.Key, property.Value));
		}

		public PSMemberInfoCollection<PSPropertyInfo> Properties { get { return _properties; } }

		public object BaseObject { get { return this; } }

		public override string ToString()
		{
			PSPropertyInfo identity = _properties["Identity"] ?? _properties["Name"];
			return identity != null ? Convert.ToString(identity.Value) : base.ToString();
		}
	}

	public abstract class PSMemberInfo
	{
		public abstract string Name { get; }

		public abstract object Value { get; set; }
	}

	public abstract class PSPropertyInfo : PSMemberInfo
	{
	}

	public class PSNoteProperty : PSPropertyInfo
	{
		private readonly string _name;
		private object _value;

		public PSNoteProperty(string name, object value)
		{
			_name = name;
			_value = value;
		}

		public override string Name { get { return _name; } }

		public override object Value { get { return _value; } set { _value = value; } }

		public override string ToString()
		{
			return _name + "=" + Convert.ToString(_value);
		}
	}

	/// <summary>The members of a PSObject, by name (case not regarded); null for a name it has not.</summary>
	public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
	{
		private readonly List<T> _members = new List<T>();

		public T this[string name]
		{
			get { return _members.Find(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public void Add(T member)
		{
			_members.Add(member);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _members.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _members.GetEnumerator();
		}
	}

	public sealed class PSCredential
	{
		private readonly string _userName;
		private readonly SecureString _password;

		public PSCredential(string userName, SecureString password)
		{
			if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");
			if (password == null) throw new ArgumentNullException("password");
			_userName = userName;
			_password = password;
		}

		public string UserName { get { return _userName; } }

		public SecureString Password { get { return _password; } }
	}

	public sealed class PSSnapInInfo
	{
		private readonly string _name;

		internal PSSnapInInfo(string name)
		{
			_name = name;
		}

		public string Name { get { return _name; } }
	}

	public class ErrorRecord
	{
		private readonly Exception _exception;
		private readonly string _fullyQualifiedErrorId;
		private readonly object _targetObject;

		public ErrorRecord(Exception exception, string errorId, object targetObject)
		{
			_exception = exception;
			_fullyQualifiedErrorId = errorId;
			_targetObject = targetObject;
		}

		public Exception Exception { get { return _exception; } }

		public string FullyQualifiedErrorId { get { return _fullyQualifiedErrorId; } }

		public object TargetObject { get { return _targetObject; } }

		public override string ToString()
		{
			return _exception.Message;
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message) { }

		public RuntimeException(string message, Exception innerException) : base(message, innerException) { }
	}

	public class CommandNotFoundException : RuntimeException
	{
		public CommandNotFoundException(string commandName)
			: base("The term '" + commandName + "' is not recognized as the name of a cmdlet, function, script file, or operable program.")
		{
		}
	}

	public class PSArgumentException : ArgumentException
	{
		public PSArgumentException(string message) : base(message) { }
	}

	public class PSDataCollection<T> : Collection<T>
	{
	}

	public sealed class PSDataStreams
	{
		private readonly PSDataCollection<ErrorRecord> _error = new PSDataCollection<ErrorRecord>();

		public PSDataCollection<ErrorRecord> Error { get { return _error; } }

		public void ClearStreams()
		{
			_error.Clear();
		}
	}

	/// <summary>The commands of a PowerShell object, each with the parameters added after it.</summary>
	public sealed class PSCommand
	{
		private readonly CommandCollection _commands = new CommandCollection();

		public CommandCollection Commands { get { return _commands; } }

		public PSCommand AddCommand(string command)
		{
			_commands.Add(new Command(command));
			return this;
		}

		public PSCommand AddCommand(Command command)
		{
			_commands.Add(command);
			return this;
		}

		public PSCommand AddParameter(string parameterName, object value)
		{
			LastCommand().Parameters.Add(parameterName, value);
			return this;
		}

		public PSCommand AddParameter(string parameterName)
		{
			LastCommand().Parameters.Add(parameterName);
			return this;
		}

		public void Clear()
		{
			_commands.Clear();
		}

		private Command LastCommand()
		{
			if (_commands.Count == 0)
				throw new InvalidOperationException("A command is required to add a parameter.");
			return _commands[_commands.Count - 1];
		}
	}

	/// <summary>Runs its commands in its runspace (an open one, else a local one of its own).</summary>
	public sealed class PowerShell : IDisposable
	{
		private PSCommand _commands = new PSCommand();
		private Runspace _runspace;
		private readonly PSDataStreams _streams = new PSDataStreams();

		private PowerShell()
		{
		}

		public static PowerShell Create()
		{
			return new PowerShell();
		}

		public PSCommand Commands
		{
			get { return _commands; }
			set { _commands = value ?? new PSCommand(); }
		}

		public Runspace Runspace
		{
			get { return _runspace; }
			set { _runspace = value; }
		}

		public PSDataStreams Streams { get { return _streams; } }

		public bool HadErrors { get { return _streams.Error.Count != 0; } }

		public PowerShell AddCommand(string command)
		{
			_commands.AddCommand(command);
			return this;
		}

		public PowerShell AddParameter(string parameterName, object value)
		{
			_commands.AddParameter(parameterName, value);
			return this;
		}

		public Collection<PSObject> Invoke()
		{
			if (_runspace != null)
				_runspace.EnsureOpened();
			_streams.Error.Clear();
			return Runspace.Run(_commands.Commands, _streams.Error);
		}

		public void Stop()
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Runs scripts in a runspace (one command a line).</summary>
	public class RunspaceInvoke : IDisposable
	{
		private readonly Runspace _runspace;

		public RunspaceInvoke()
			: this(RunspaceFactory.CreateRunspace())
		{
			_runspace.Open();
		}

		public RunspaceInvoke(Runspace runspace)
		{
			_runspace = runspace;
		}

		public Collection<PSObject> Invoke(string script)
		{
			_runspace.EnsureOpened();
			return ExchangeManagementShell.InvokeScript(script, new List<ErrorRecord>());
		}

		public void Dispose()
		{
		}
	}
}
