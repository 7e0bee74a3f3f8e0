using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PellaLor.Tests.UserDirectory
{
	/// <summary>
	/// An Active Directory of the test: OpenLDAP's slapd (Debian's package, which build.sh installs) on a free loopback
	/// port, with its configuration and database in a folder of its own. Its schema holds the Active Directory attributes
	/// the gateway's directory reads (and the containers and Exchange servers of the configuration that the Exchange
	/// edition's server directory reads), its root DSE names the domain's naming contexts as a domain controller's does, and
	/// anyone may read it.
	/// </summary>
	internal sealed class LdapServer : IDisposable
	{
		public const string NamingContext = "dc=corp,dc=test";

		// the Active Directory attributes and classes the directory reads, under OpenLDAP's experimental arc
		private const string Schema = @"objectidentifier TestAD 1.3.6.1.4.1.4203.666.13
attributetype ( TestAD:1 NAME 'objectGUID' EQUALITY octetStringMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.40 SINGLE-VALUE )
attributetype ( TestAD:2 NAME 'sAMAccountName' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
attributetype ( TestAD:3 NAME 'userPrincipalName' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
attributetype ( TestAD:4 NAME 'proxyAddresses' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 )
attributetype ( TestAD:5 NAME 'mailNickname' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
attributetype ( TestAD:6 NAME 'userAccountControl' EQUALITY integerMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.27 SINGLE-VALUE )
attributetype ( TestAD:7 NAME 'defaultNamingContext' EQUALITY distinguishedNameMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.12 SINGLE-VALUE )
attributetype ( TestAD:8 NAME 'configurationNamingContext' EQUALITY distinguishedNameMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.12 SINGLE-VALUE )
attributetype ( TestAD:9 NAME 'rootDomainNamingContext' EQUALITY distinguishedNameMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.12 SINGLE-VALUE )
attributetype ( TestAD:10 NAME 'objectCategory' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
objectclass ( TestAD:100 NAME 'user' SUP inetOrgPerson STRUCTURAL MAY ( objectGUID $ sAMAccountName $ userPrincipalName $ proxyAddresses $ mailNickname $ userAccountControl $ objectCategory ) )
attributetype ( TestAD:11 NAME 'serverRole' EQUALITY integerMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.27 SINGLE-VALUE )
attributetype ( TestAD:12 NAME 'networkAddress' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 )
attributetype ( TestAD:13 NAME 'legacyExchangeDN' EQUALITY caseIgnoreMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )
objectclass ( TestAD:101 NAME 'container' SUP top STRUCTURAL MUST cn MAY ( objectCategory $ objectGUID ) )
objectclass ( TestAD:102 NAME 'msExchExchangeServer' SUP top STRUCTURAL MUST cn MAY ( objectCategory $ name $ serverRole $ networkAddress $ serialNumber $ legacyExchangeDN $ distinguishedName ) )
attributetype ( TestAD:14 NAME 'groupType' EQUALITY integerMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.27 SINGLE-VALUE )
objectclass ( TestAD:103 NAME 'group' SUP top STRUCTURAL MUST cn MAY ( name $ objectGUID $ sAMAccountName $ mail $ proxyAddresses $ mailNickname $ groupType $ objectCategory ) )
";

		private readonly string _folder = Path.Combine(Path.GetTempPath(), "ldap-" + Guid.NewGuid().ToString("N"));
		private readonly Process _slapd;

		/// <summary>Starts the server with the domain's entry, an organizational unit People and the given entries (LDIF).</summary>
		public LdapServer(string entries)
		{
			Port = TestEnvironment.FreePort();
			string database = Path.Combine(_folder, "db");
			Directory.CreateDirectory(database);
			File.WriteAllText(Path.Combine(_folder, "ad.schema"), Schema);
			File.WriteAllText(Path.Combine(_folder, "rootdse.ldif"),
				"dn:\ndefaultNamingContext: " + NamingContext + "\nconfigurationNamingContext: cn=Configuration," + NamingContext + "\nrootDomainNamingContext: " + NamingContext + "\n");
			string configuration = Path.Combine(_folder, "slapd.conf");
			File.WriteAllText(configuration,
				"include /etc/ldap/schema/core.schema\n" +
				"include /etc/ldap/schema/cosine.schema\n" +
				"include /etc/ldap/schema/inetorgperson.schema\n" +
				"include " + Path.Combine(_folder, "ad.schema") + "\n" +
				"modulepath /usr/lib/ldap\n" +
				"moduleload back_mdb\n" +
				"pidfile " + Path.Combine(_folder, "slapd.pid") + "\n" +
				"rootDSE " + Path.Combine(_folder, "rootdse.ldif") + "\n" +
				"database mdb\n" +
				"suffix \"" + NamingContext + "\"\n" +
				"directory " + database + "\n");
			string data = Path.Combine(_folder, "data.ldif");
			File.WriteAllText(data,
				"dn: " + NamingContext + "\nobjectClass: dcObject\nobjectClass: organization\ndc: corp\no: Corp\n\n" +
				"dn: ou=People," + NamingContext + "\nobjectClass: organizationalUnit\nou: People\n\n" + entries);

			Run(Program("slapadd"), "-f \"" + configuration + "\" -l \"" + data + "\"");
			ProcessStartInfo startInfo = new ProcessStartInfo(Program("slapd"), "-d 0 -f \"" + configuration + "\" -h ldap://127.0.0.1:" + Port + "/");
			startInfo.UseShellExecute = false;
			_slapd = Process.Start(startInfo);
			WaitForPort();
		}

		/// <summary>The server as the gateway's Active Directory settings name it.</summary>
		public string Server
		{
			get { return "127.0.0.1:" + Port; }
		}

		public int Port { get; private set; }

		/// <summary>
		/// The LDIF of a mailbox user of People. Mono's directory client hands binary values as UTF-8 text, so the object
		/// GUIDs of the tests are ones whose bytes are text.
		/// </summary>
		public static string User(Guid objectGuid, string accountName, string givenName, string surname, string mail, params string[] proxyAddresses)
		{
			StringBuilder entry = new StringBuilder();
			entry.Append("dn: cn=").Append(givenName).Append(' ').Append(surname).Append(",ou=People,").Append(NamingContext).Append('\n');
			entry.Append("objectClass: user\nobjectCategory: person\ncn: ").Append(givenName).Append(' ').Append(surname).Append('\n');
			entry.Append("givenName: ").Append(givenName).Append("\nsn: ").Append(surname).Append('\n');
			entry.Append("sAMAccountName: ").Append(accountName).Append("\nuserPrincipalName: ").Append(mail).Append('\n');
			entry.Append("mail: ").Append(mail).Append("\nmailNickname: ").Append(accountName).Append('\n');
			entry.Append("proxyAddresses: SMTP:").Append(mail).Append('\n');
			foreach (string proxyAddress in proxyAddresses)
			{
				entry.Append("proxyAddresses: ").Append(proxyAddress).Append('\n');
			}
			entry.Append("objectGUID:: ").Append(Convert.ToBase64String(objectGuid.ToByteArray())).Append("\n\n");
			return entry.ToString();
		}

		/// <summary>The LDIF of a mail-enabled group of People with the given groupType (bit 0x80000000: security-enabled).</summary>
		public static string Group(Guid objectGuid, string accountName, string mail, int groupType)
		{
			return "dn: cn=" + accountName + ",ou=People," + NamingContext + "\nobjectClass: group\nobjectCategory: group\ncn: " + accountName
				+ "\nname: " + accountName + "\nsAMAccountName: " + accountName + "\nmail: " + mail + "\nmailNickname: " + accountName + "\nproxyAddresses: SMTP:" + mail
				+ "\ngroupType: " + groupType + "\nobjectGUID:: " + Convert.ToBase64String(objectGuid.ToByteArray()) + "\n\n";
		}

		public void Dispose()
		{
			// slapd stops on SIGTERM
			TestEnvironment.Terminate(_slapd, 30000);
			_slapd.Dispose();
			Directory.Delete(_folder, true);
		}

		private void WaitForPort()
		{
			for (int attempt = 0; attempt != 150; attempt++)
			{
				if (_slapd.HasExited)
				{
					throw new InvalidOperationException("slapd stopped with exit code " + _slapd.ExitCode);
				}
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", Port))
					{
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			throw new InvalidOperationException("slapd does not listen on port " + Port);
		}

		// the OpenLDAP programs are in /usr/sbin, which the PATH of a user that is not root may leave out
		private static string Program(string name)
		{
			string path = Path.Combine("/usr/sbin", name);
			return File.Exists(path) ? path : name;
		}

		private static void Run(string program, string arguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardError = true;
			using (Process process = Process.Start(startInfo))
			{
				string errors = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new InvalidOperationException(program + " failed: " + errors);
				}
			}
		}
	}
}
