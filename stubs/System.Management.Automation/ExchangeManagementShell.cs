// Stands in for the cmdlets of the Exchange Management Shell (Exchange is a host program that can't be had): every command a
// pipeline, a PowerShell object or RunspaceInvoke runs is written as one line ("Verb-Noun -Parameter value ...") to a journal
// file, the one the environment variable EXCHANGE_MANAGEMENT_SHELL_JOURNAL names (else ExchangeManagementShell.journal in the
// temporary folder). A command is answered from the journal: its lines are run again in order over an empty organization,
// whose objects are kept by noun (TransportAgent, User, ExchangeServer, MailboxDatabase, ADPermission, ...), each one the
// parameters it was made with. So Get-TransportAgent finds what Install-TransportAgent installed, and a test sets data up by
// writing lines to the journal before the product runs (e.g. New-User -Identity "svc" -RecipientType "User"). Lines that
// begin with # are remarks (the stand-in writes the remote sessions it opens as such).
//   New-, Install-, Add-: make an object (New/Install refuse an identity that exists; Add makes one more, as a permission).
//     Install-TransportAgent makes the agent disabled, valid when its AssemblyPath is a file.
//   Set-, Enable-, Disable-: change the object of that identity (Enabled true/false); Enable-Mailbox makes the mailbox of a
//     User and makes its RecipientType UserMailbox.
//   Remove-, Uninstall-: drop the objects that match; Get-: the objects whose properties match every parameter given.
//   An object that none matches is an error ("couldn't be found"), but Get-TransportAgent then answers no agent, as a server
//   without the agents answers; a verb not known is a CommandNotFoundException.
// -Confirm, -Server and -DomainController are options of the call, not properties.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Management.Automation
{
	internal sealed class ExchangeManagementShell
	{
		internal const string JOURNAL_VARIABLE = "EXCHANGE_MANAGEMENT_SHELL_JOURNAL";

		private static readonly object _journalLock = new object();

		private readonly Dictionary<string, List<Dictionary<string, object>>> _objects = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);

		internal static string JournalPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(JOURNAL_VARIABLE);
				return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "ExchangeManagementShell.journal") : path;
			}
		}

		/// <summary>Runs one command: records it in the journal, then answers it from all the journal holds.</summary>
		internal static Collection<PSObject> Invoke(string name, IList<KeyValuePair<string, object>> parameters, IList<ErrorRecord> errors)
		{
			string line = Format(name, parameters);
			List<string> lines;
			lock (_journalLock)
			{
				lines = ReadJournal();
				File.AppendAllText(JournalPath, line + Environment.NewLine);
			}

			ExchangeManagementShell organization = new ExchangeManagementShell();
			foreach (string earlier in lines)
			{
				List<KeyValuePair<string, object>> earlierParameters;
				string earlierName = Parse(earlier, out earlierParameters);
				if (earlierName != null)
				{
					try { organization.Run(earlierName, earlierParameters, new List<ErrorRecord>()); }
					catch (RuntimeException) { }
				}
			}
			return organization.Run(name, parameters, errors);
		}

		/// <summary>Runs the commands of a script, one a line.</summary>
		internal static Collection<PSObject> InvokeScript(string script, IList<ErrorRecord> errors)
		{
			Collection<PSObject> results = new Collection<PSObject>();
			foreach (string line in script.Split(new char[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				List<KeyValuePair<string, object>> parameters;
				string name = Parse(line, out parameters);
				if (name != null)
				{
					foreach (PSObject result in Invoke(name, parameters, errors))
						results.Add(result);
				}
			}
			return results;
		}

		/// <summary>Writes a remark to the journal.</summary>
		internal static void Remark(string text)
		{
			lock (_journalLock)
			{
				File.AppendAllText(JournalPath, "# " + text + Environment.NewLine);
			}
		}

		private static List<string> ReadJournal()
		{
			string path = JournalPath;
			return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
		}

		private Collection<PSObject> Run(string name, IList<KeyValuePair<string, object>> parameters, IList<ErrorRecord> errors)
		{
			int dash = name.IndexOf('-');
			if (dash <= 0 || dash == name.Length - 1)
				throw new CommandNotFoundException(name);
			string verb = name.Substring(0, dash).ToLowerInvariant();
			string noun = name.Substring(dash + 1);

			Dictionary<string, object> given = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				if (!IsOption(parameter.Key))
					given[parameter.Key] = parameter.Value ?? true;
			}
			string identity = given.ContainsKey("Identity") ? Convert.ToString(given["Identity"], CultureInfo.InvariantCulture) : (given.ContainsKey("Name") ? Convert.ToString(given["Name"], CultureInfo.InvariantCulture) : null);

			List<Dictionary<string, object>> objects;
			if (!_objects.TryGetValue(noun, out objects))
			{
				objects = new List<Dictionary<string, object>>();
				_objects[noun] = objects;
			}
			Collection<PSObject> results = new Collection<PSObject>();

			switch (verb)
			{
				case "new":
				case "install":
				case "add":
					if (verb != "add" && identity != null && FindByIdentity(objects, identity) != null)
					{
						errors.Add(new ErrorRecord(new InvalidOperationException(noun + " \"" + identity + "\" already exists."), name, identity));
						break;
					}
					Dictionary<string, object> made = new Dictionary<string, object>(given, StringComparer.OrdinalIgnoreCase);
					if (identity != null)
					{
						if (!made.ContainsKey("Identity")) made["Identity"] = identity;
						if (!made.ContainsKey("Name")) made["Name"] = identity;
					}
					if (verb == "install" && StringComparer.OrdinalIgnoreCase.Equals(noun, "TransportAgent"))
					{
						made["Enabled"] = false;
						made["IsValid"] = made.ContainsKey("AssemblyPath") && File.Exists(Convert.ToString(made["AssemblyPath"], CultureInfo.InvariantCulture));
					}
					objects.Add(made);
					results.Add(new PSObject(made));
					break;

				case "set":
				case "enable":
				case "disable":
					Dictionary<string, object> found = identity == null ? null : FindByIdentity(objects, identity);
					if (found == null && verb == "enable" && StringComparer.OrdinalIgnoreCase.Equals(noun, "Mailbox"))
					{
						found = EnableMailbox(identity, given, objects);
					}
					if (found == null)
					{
						errors.Add(NotFound(name, noun, identity));
						break;
					}
					foreach (KeyValuePair<string, object> parameter in given)
						found[parameter.Key] = parameter.Value;
					if (verb != "set")
						found["Enabled"] = verb == "enable";
					break;

				case "remove":
				case "uninstall":
					if (objects.RemoveAll(o => Matches(o, given)) == 0)
						errors.Add(NotFound(name, noun, identity));
					break;

				case "get":
					foreach (Dictionary<string, object> candidate in objects)
					{
						if (Matches(candidate, given))
							results.Add(new PSObject(new Dictionary<string, object>(candidate, StringComparer.OrdinalIgnoreCase)));
					}
					if (results.Count == 0 && identity != null && !StringComparer.OrdinalIgnoreCase.Equals(noun, "TransportAgent"))
						errors.Add(NotFound(name, noun, identity));
					break;

				default:
					throw new CommandNotFoundException(name);
			}
			return results;
		}

		/// <summary>Enable-Mailbox: the user of that identity gets a mailbox.</summary>
		private Dictionary<string, object> EnableMailbox(string identity, Dictionary<string, object> given, List<Dictionary<string, object>> mailboxes)
		{
			List<Dictionary<string, object>> users;
			Dictionary<string, object> user = _objects.TryGetValue("User", out users) ? FindByIdentity(users, identity) : null;
			if (user == null)
				return null;
			user["RecipientType"] = "UserMailbox";
			Dictionary<string, object> mailbox = new Dictionary<string, object>(user, StringComparer.OrdinalIgnoreCase);
			mailboxes.Add(mailbox);
			return mailbox;
		}

		private static ErrorRecord NotFound(string name, string noun, string identity)
		{
			return new ErrorRecord(new InvalidOperationException("The operation couldn't be performed because object '" + identity + "' couldn't be found."), name + ":" + noun, identity);
		}

		private static bool IsOption(string parameterName)
		{
			return StringComparer.OrdinalIgnoreCase.Equals(parameterName, "Confirm") ||
				StringComparer.OrdinalIgnoreCase.Equals(parameterName, "Server") ||
				StringComparer.OrdinalIgnoreCase.Equals(parameterName, "DomainController");
		}

		private static Dictionary<string, object> FindByIdentity(List<Dictionary<string, object>> objects, string identity)
		{
			Dictionary<string, object> wanted = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			wanted["Identity"] = identity;
			return objects.Find(o => Matches(o, wanted));
		}

		/// <summary>Every parameter given is a property of the object with the same value (Identity: its Identity or Name).</summary>
		private static bool Matches(Dictionary<string, object> candidate, Dictionary<string, object> given)
		{
			foreach (KeyValuePair<string, object> parameter in given)
			{
				string wanted = Text(parameter.Value);
				bool matches = candidate.ContainsKey(parameter.Key) && StringComparer.OrdinalIgnoreCase.Equals(Text(candidate[parameter.Key]), wanted);
				if (!matches && StringComparer.OrdinalIgnoreCase.Equals(parameter.Key, "Identity"))
					matches = candidate.ContainsKey("Name") && StringComparer.OrdinalIgnoreCase.Equals(Text(candidate["Name"]), wanted);
				if (!matches)
					return false;
			}
			return true;
		}

		private static string Text(object value)
		{
			Array array = value as Array;
			if (array != null)
			{
				List<string> items = new List<string>();
				foreach (object item in array)
					items.Add(Text(item));
				return string.Join(",", items.ToArray());
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		#region The journal's lines

		private static string Format(string name, IList<KeyValuePair<string, object>> parameters)
		{
			StringBuilder line = new StringBuilder(name);
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				line.Append(" -").Append(parameter.Key);
				if (parameter.Value != null)
					line.Append(' ').Append(FormatValue(parameter.Value));
			}
			return line.ToString();
		}

		private static string FormatValue(object value)
		{
			if (value is bool)
				return (bool)value ? "$true" : "$false";
			if (value is int || value is long || value is short || value is byte)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			Array array = value as Array;
			if (array != null)
			{
				List<string> items = new List<string>();
				foreach (object item in array)
					items.Add(FormatValue(item));
				return string.Join(",", items.ToArray());
			}
			PSCredential credential = value as PSCredential;
			string text = credential != null ? credential.UserName : Convert.ToString(value, CultureInfo.InvariantCulture);
			return "\"" + text.Replace("`", "``").Replace("\"", "`\"").Replace("$", "`$") + "\"";
		}

		/// <summary>Reads a line back into the command's name and parameters; null for a remark or an empty line.</summary>
		private static string Parse(string line, out List<KeyValuePair<string, object>> parameters)
		{
			parameters = new List<KeyValuePair<string, object>>();
			List<string> tokens = new List<string>();
			List<bool> quoted = new List<bool>();
			int i = 0;
			line = line.Trim();
			if (line.Length == 0 || line[0] == '#')
				return null;
			while (i < line.Length)
			{
				if (char.IsWhiteSpace(line[i])) { i++; continue; }
				StringBuilder token = new StringBuilder();
				bool isQuoted = false;
				while (i < line.Length && !char.IsWhiteSpace(line[i]))
				{
					char c = line[i++];
					if (c == '"')
					{
						isQuoted = true;
						while (i < line.Length && line[i] != '"')
						{
							if (line[i] == '`' && i + 1 < line.Length) i++;
							token.Append(line[i++]);
						}
						i++;
					}
					else
					{
						token.Append(c);
					}
				}
				tokens.Add(token.ToString());
				quoted.Add(isQuoted);
			}

			for (int t = 1; t < tokens.Count; t++)
			{
				if (quoted[t] || !tokens[t].StartsWith("-", StringComparison.Ordinal))
					continue;
				string parameterName = tokens[t].Substring(1).TrimEnd(':');
				object value = null;
				if (t + 1 < tokens.Count && (quoted[t + 1] || !tokens[t + 1].StartsWith("-", StringComparison.Ordinal)))
				{
					value = quoted[t + 1] ? tokens[t + 1] : ParseValue(tokens[t + 1]);
					t++;
				}
				parameters.Add(new KeyValuePair<string, object>(parameterName, value ?? true));
			}
			return tokens[0];
		}

		private static object ParseValue(string token)
		{
			if (token.IndexOf(',') >= 0)
				return token.Split(',');
			if (StringComparer.OrdinalIgnoreCase.Equals(token, "$true"))
				return true;
			if (StringComparer.OrdinalIgnoreCase.Equals(token, "$false"))
				return false;
			int number;
			if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				return number;
			return token;
		}

		#endregion
	}
}
