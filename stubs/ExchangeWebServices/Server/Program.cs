// Stands in for the Exchange Web Services endpoint of an Exchange server (…/EWS/Exchange.asmx), which the Exchange
// edition (058) reaches through the proxies of its EWS layer (ExchangeWebServices.cs.in beside this folder) to find,
// make and fill the folders of mailboxes (the move-to-folder action, the rescan and toolbar services). It listens on
// 127.0.0.1 and keeps its mailboxes in a folder of this machine that the run or test sets up: a mailbox is a folder
// named by its SMTP address, its top of information store (msgfolderroot); a mail folder is a folder in it, a mail an
// .eml file. It answers the SOAP operations that 058 calls (GetFolder, FindFolder, CreateFolder, CreateItem, FindItem,
// GetItem, DeleteItem, MoveItem) from that store, for the mailbox the request's impersonation header (or the folder's
// mailbox) names; other operations get a SOAP fault. Each operation is written to the standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace ExchangeWebServices
{
	internal static class Program
	{
		private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
		private const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

		/// <summary>The folders that a distinguished folder ID names, in the mailbox's top of information store.</summary>
		private static readonly Dictionary<string, string> DistinguishedFolders = new Dictionary<string, string>
		{
			{ "root", "" }, { "msgfolderroot", "" }, { "inbox", "Inbox" }, { "junkemail", "Junk E-mail" }, { "deleteditems", "Deleted Items" },
			{ "sentitems", "Sent Items" }, { "drafts", "Drafts" }, { "outbox", "Outbox" }, { "calendar", "Calendar" }, { "contacts", "Contacts" },
			{ "tasks", "Tasks" }, { "notes", "Notes" }, { "journal", "Journal" },
		};

		private static string _store;
		private static XmlNamespaceManager _namespaces;

		/// <summary>
		/// `ExchangeWebServices.exe port store`: listens on http://127.0.0.1:port/ (any path) over the mailboxes of the
		/// store folder until the process ends.
		/// </summary>
		private static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: ExchangeWebServices.exe port store");
				return 1;
			}
			_store = Path.GetFullPath(args[1]);
			_namespaces = new XmlNamespaceManager(new NameTable());
			_namespaces.AddNamespace("s", Soap);
			_namespaces.AddNamespace("t", Types);
			_namespaces.AddNamespace("m", Messages);

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Exchange Web Services stand-in on http://127.0.0.1:" + port + "/EWS/Exchange.asmx over " + _store);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string answer;
				int status = 200;
				try
				{
					XmlDocument request = new XmlDocument();
					request.Load(context.Request.InputStream);
					answer = Answer(request);
				}
				catch (Exception ex)
				{
					Console.WriteLine("fault " + ex.Message);
					status = 500;
					answer = "<s:Fault><faultcode>s:Client</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></s:Fault>";
				}
				byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"" + Soap + "\" xmlns:t=\"" + Types
					+ "\" xmlns:m=\"" + Messages + "\"><s:Header><t:ServerVersionInfo MajorVersion=\"8\" MinorVersion=\"1\" MajorBuildNumber=\"240\" MinorBuildNumber=\"6\" Version=\"Exchange2007_SP1\" />"
					+ "</s:Header><s:Body>" + answer + "</s:Body></s:Envelope>");
				try
				{
					context.Response.StatusCode = status;
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.ContentLength64 = body.Length;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
				}
			}
		}

		#region operations

		/// <summary>The body of the answer to the request's operation.</summary>
		private static string Answer(XmlDocument request)
		{
			XmlElement operation = (XmlElement)request.SelectSingleNode("/s:Envelope/s:Body/*", _namespaces);
			if (operation == null)
				throw new InvalidOperationException("no operation in the request");
			XmlNode impersonated = request.SelectSingleNode("/s:Envelope/s:Header/t:ExchangeImpersonation/t:ConnectingSID/*", _namespaces);
			string mailbox = impersonated == null ? null : impersonated.InnerText.Trim().ToLowerInvariant();
			StringBuilder messages = new StringBuilder();
			string name = operation.LocalName;
			switch (name)
			{
				case "GetFolder":
					foreach (XmlElement id in operation.SelectNodes("m:FolderIds/*", _namespaces))
						messages.Append(Respond(name, () => FolderElements("m:Folders", Folder(id, mailbox))));
					break;
				case "FindFolder":
					foreach (XmlElement id in operation.SelectNodes("m:ParentFolderIds/*", _namespaces))
						messages.Append(Respond(name, () => FindFolder(Folder(id, mailbox), operation)));
					break;
				case "CreateFolder":
					XmlElement parent = (XmlElement)operation.SelectSingleNode("m:ParentFolderId/*", _namespaces);
					foreach (XmlElement folder in operation.SelectNodes("m:Folders/*", _namespaces))
						messages.Append(Respond(name, () => FolderElements("m:Folders", CreateFolder(Folder(parent, mailbox), folder))));
					break;
				case "CreateItem":
					XmlElement target = (XmlElement)operation.SelectSingleNode("m:SavedItemFolderId/*", _namespaces);
					foreach (XmlElement item in operation.SelectNodes("m:Items/*", _namespaces))
						messages.Append(Respond(name, () => ItemElements("m:Items", new[] { CreateItem(target, mailbox, operation.GetAttribute("MessageDisposition"), item) }, false)));
					break;
				case "FindItem":
					foreach (XmlElement id in operation.SelectNodes("m:ParentFolderIds/*", _namespaces))
						messages.Append(Respond(name, () => FindItem(Folder(id, mailbox), operation)));
					break;
				case "GetItem":
					bool mime = operation.SelectSingleNode("m:ItemShape/t:IncludeMimeContent[.='true']", _namespaces) != null;
					foreach (XmlElement id in operation.SelectNodes("m:ItemIds/*", _namespaces))
						messages.Append(Respond(name, () => ItemElements("m:Items", new[] { Item(id) }, mime)));
					break;
				case "DeleteItem":
					foreach (XmlElement id in operation.SelectNodes("m:ItemIds/*", _namespaces))
						messages.Append(Respond(name, () => { string mail = Item(id); File.Delete(mail); Console.WriteLine("DeleteItem " + Relative(mail)); return ""; }));
					break;
				case "MoveItem":
					XmlElement to = (XmlElement)operation.SelectSingleNode("m:ToFolderId/*", _namespaces);
					foreach (XmlElement id in operation.SelectNodes("m:ItemIds/*", _namespaces))
						messages.Append(Respond(name, () => ItemElements("m:Items", new[] { MoveItem(Item(id), Folder(to, mailbox)) }, false)));
					break;
				default:
					throw new NotSupportedException("the stand-in does not answer " + name);
			}
			return "<m:" + name + "Response><m:ResponseMessages>" + messages + "</m:ResponseMessages></m:" + name + "Response>";
		}

		/// <summary>One response message of the operation: its content, or the error that the store gave.</summary>
		private static string Respond(string operation, Func<string> content)
		{
			string element = "m:" + operation + "ResponseMessage";
			try
			{
				string result = content();
				return "<" + element + " ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode>" + result + "</" + element + ">";
			}
			catch (StoreException ex)
			{
				Console.WriteLine(operation + " " + ex.Code + " " + ex.Message);
				return "<" + element + " ResponseClass=\"Error\"><m:MessageText>" + SecurityElement.Escape(ex.Message) + "</m:MessageText><m:ResponseCode>"
					+ ex.Code + "</m:ResponseCode><m:DescriptiveLinkKey>0</m:DescriptiveLinkKey></" + element + ">";
			}
		}

		/// <summary>The subfolders of the folder (deep: all below it) that the request's restriction takes.</summary>
		private static string FindFolder(string folder, XmlElement operation)
		{
			SearchOption option = operation.GetAttribute("Traversal") == "Deep" ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			XmlElement restriction = (XmlElement)operation.SelectSingleNode("m:Restriction/*", _namespaces);
			string[] found = Directory.GetDirectories(folder, "*", option).Where(sub => restriction == null || Matches(restriction, Field.Folder(sub))).OrderBy(sub => sub, StringComparer.Ordinal).ToArray();
			StringBuilder folders = new StringBuilder();
			foreach (string sub in found)
				folders.Append(FolderElement(sub));
			return "<m:RootFolder TotalItemsInView=\"" + found.Length + "\" IncludesLastItemInRange=\"true\"><t:Folders>" + folders + "</t:Folders></m:RootFolder>";
		}

		/// <summary>Makes a subfolder of the name in the folder.</summary>
		private static string CreateFolder(string parent, XmlElement folder)
		{
			string name = Text(folder, "t:DisplayName");
			if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				throw new StoreException("ErrorInvalidFolderName", "the folder name is not valid");
			string created = Path.Combine(parent, name);
			if (Directory.Exists(created))
				throw new StoreException("ErrorFolderExists", "a folder of that name exists");
			Directory.CreateDirectory(created);
			Console.WriteLine("CreateFolder " + Relative(created));
			return created;
		}

		/// <summary>Saves the item's MIME content as a mail of the folder (a mail is only saved: the stand-in sends none).</summary>
		private static string CreateItem(XmlElement target, string mailbox, string disposition, XmlElement item)
		{
			if (disposition != "" && disposition != "SaveOnly")
				throw new StoreException("ErrorInvalidOperation", "the stand-in saves mails and sends none");
			string folder = target == null ? Folder(Distinguished("drafts"), mailbox) : Folder(target, mailbox);
			string mime = Text(item, "t:MimeContent");
			if (mime == null)
				throw new StoreException("ErrorMimeContentInvalid", "the item has no MIME content");
			string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + (Text(item, "t:IsRead") == "true" ? ".read" : "") + ".eml");
			File.WriteAllBytes(file, Convert.FromBase64String(mime));
			Console.WriteLine("CreateItem " + Relative(file));
			return file;
		}

		/// <summary>The mails of the folder that the request's restriction takes, a page of them where it asks for one.</summary>
		private static string FindItem(string folder, XmlElement operation)
		{
			XmlElement restriction = (XmlElement)operation.SelectSingleNode("m:Restriction/*", _namespaces);
			string[] mails = Directory.GetFiles(folder, "*.eml").Where(mail => restriction == null || Matches(restriction, Field.Mail(mail)))
				.OrderByDescending(File.GetLastWriteTimeUtc).ToArray();
			XmlElement page = (XmlElement)operation.SelectSingleNode("m:IndexedPageItemView", _namespaces);
			int offset = page == null || page.GetAttribute("Offset") == "" ? 0 : int.Parse(page.GetAttribute("Offset"));
			int count = page == null || page.GetAttribute("MaxEntriesReturned") == "" ? mails.Length : int.Parse(page.GetAttribute("MaxEntriesReturned"));
			string[] returned = mails.Skip(offset).Take(count).ToArray();
			return "<m:RootFolder IndexedPagingOffset=\"" + (offset + returned.Length) + "\" TotalItemsInView=\"" + mails.Length + "\" IncludesLastItemInRange=\""
				+ (offset + returned.Length >= mails.Length ? "true" : "false") + "\">" + ItemElements("t:Items", returned, false) + "</m:RootFolder>";
		}

		private static string MoveItem(string mail, string folder)
		{
			string moved = Path.Combine(folder, Path.GetFileName(mail));
			File.Move(mail, moved);
			Console.WriteLine("MoveItem " + Relative(mail) + " " + Relative(moved));
			return moved;
		}

		#endregion

		#region store

		/// <summary>An error of the store, which EWS names by its response code.</summary>
		private sealed class StoreException : Exception
		{
			public readonly string Code;

			public StoreException(string code, string message) : base(message)
			{
				Code = code;
			}
		}

		private static XmlElement Distinguished(string name)
		{
			XmlElement id = new XmlDocument().CreateElement("t", "DistinguishedFolderId", Types);
			id.SetAttribute("Id", name);
			return id;
		}

		/// <summary>
		/// The folder of the store that a folder ID names: a FolderId (the folder's path in the store), or a
		/// DistinguishedFolderId of the mailbox it names or else of the impersonated one (its folder made when the mailbox
		/// has none yet, as each Exchange mailbox has them).
		/// </summary>
		private static string Folder(XmlElement id, string mailbox)
		{
			if (id.LocalName == "FolderId")
			{
				string folder = FromId(id.GetAttribute("Id"));
				if (!Directory.Exists(folder))
					throw new StoreException("ErrorItemNotFound", "no folder of that ID");
				return folder;
			}
			string owner = Text(id, "t:Mailbox/t:EmailAddress");
			owner = string.IsNullOrEmpty(owner) ? mailbox : owner.Trim().ToLowerInvariant();
			string root = owner == null ? null : Path.Combine(_store, owner);
			if (root == null || !Directory.Exists(root))
				throw new StoreException("ErrorNonExistentMailbox", "no mailbox " + owner + " in the store");
			string path;
			if (!DistinguishedFolders.TryGetValue(id.GetAttribute("Id"), out path))
				throw new StoreException("ErrorFolderNotFound", "the stand-in has no folder " + id.GetAttribute("Id"));
			string distinguished = Path.Combine(root, path);
			Directory.CreateDirectory(distinguished);
			return distinguished;
		}

		/// <summary>The mail of the store that an item ID names.</summary>
		private static string Item(XmlElement id)
		{
			string mail = FromId(id.GetAttribute("Id"));
			if (!File.Exists(mail))
				throw new StoreException("ErrorItemNotFound", "no item of that ID");
			return mail;
		}

		private static string Relative(string path)
		{
			return path.Substring(_store.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
		}

		/// <summary>The ID of a folder or mail: its path in the store.</summary>
		private static string ToId(string path)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(Relative(path)));
		}

		private static string FromId(string id)
		{
			string relative;
			try
			{
				relative = Encoding.UTF8.GetString(Convert.FromBase64String(id));
			}
			catch (FormatException)
			{
				throw new StoreException("ErrorInvalidIdMalformed", "the ID is malformed");
			}
			string path = Path.GetFullPath(Path.Combine(_store, relative));
			if (relative.Contains("..") || !path.StartsWith(_store + Path.DirectorySeparatorChar, StringComparison.Ordinal))
				throw new StoreException("ErrorInvalidIdMalformed", "the ID is malformed");
			return path;
		}

		/// <summary>The mailbox's top of information store, which a folder is in.</summary>
		private static bool IsMailboxRoot(string folder)
		{
			return Path.GetDirectoryName(folder) == _store;
		}

		#endregion

		#region elements

		private static string FolderElements(string element, string folder)
		{
			return "<" + element + ">" + FolderElement(folder) + "</" + element + ">";
		}

		private static string FolderElement(string folder)
		{
			string[] mails = Directory.GetFiles(folder, "*.eml");
			return "<t:Folder><t:FolderId Id=\"" + ToId(folder) + "\" ChangeKey=\"AQAAAA==\" />"
				+ (IsMailboxRoot(folder) ? "" : "<t:ParentFolderId Id=\"" + ToId(Path.GetDirectoryName(folder)) + "\" ChangeKey=\"AQAAAA==\" />")
				+ "<t:FolderClass>IPF.Note</t:FolderClass><t:DisplayName>" + SecurityElement.Escape(IsMailboxRoot(folder) ? "Top of Information Store" : Path.GetFileName(folder))
				+ "</t:DisplayName><t:TotalCount>" + mails.Length + "</t:TotalCount><t:ChildFolderCount>" + Directory.GetDirectories(folder).Length
				+ "</t:ChildFolderCount><t:UnreadCount>" + mails.Count(mail => !mail.EndsWith(".read.eml", StringComparison.Ordinal)) + "</t:UnreadCount></t:Folder>";
		}

		/// <summary>The mails as EWS messages: their IDs, folder, class, subject, sender, date, size and read state (and MIME content).</summary>
		private static string ItemElements(string element, IEnumerable<string> mails, bool mime)
		{
			StringBuilder items = new StringBuilder("<" + element + ">");
			foreach (string mail in mails)
			{
				Field field = Field.Mail(mail);
				items.Append("<t:Message><t:ItemId Id=\"" + ToId(mail) + "\" ChangeKey=\"AQAAAA==\" /><t:ParentFolderId Id=\"" + ToId(Path.GetDirectoryName(mail)) + "\" ChangeKey=\"AQAAAA==\" />");
				if (mime)
					items.Append("<t:MimeContent CharacterSet=\"UTF-8\">" + Convert.ToBase64String(File.ReadAllBytes(mail)) + "</t:MimeContent>");
				items.Append("<t:ItemClass>IPM.Note</t:ItemClass><t:Subject>" + SecurityElement.Escape(field.Get("item:Subject")) + "</t:Subject><t:DateTimeReceived>"
					+ field.Get("item:DateTimeReceived") + "</t:DateTimeReceived><t:Size>" + new FileInfo(mail).Length + "</t:Size><t:HasAttachments>false</t:HasAttachments>"
					+ "<t:From><t:Mailbox><t:EmailAddress>" + SecurityElement.Escape(field.Get("message:From")) + "</t:EmailAddress></t:Mailbox></t:From><t:IsRead>"
					+ (mail.EndsWith(".read.eml", StringComparison.Ordinal) ? "true" : "false") + "</t:IsRead></t:Message>");
			}
			return items.Append("</" + element + ">").ToString();
		}

		private static string Text(XmlElement element, string path)
		{
			XmlNode node = element.SelectSingleNode(path, _namespaces);
			return node == null ? null : node.InnerText;
		}

		#endregion

		#region restrictions

		/// <summary>The fields of a folder or mail that a restriction can name (FieldURI); an extended property has none.</summary>
		private sealed class Field
		{
			private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

			public static Field Folder(string folder)
			{
				Field field = new Field();
				field._values["folder:DisplayName"] = Path.GetFileName(folder);
				field._values["folder:FolderClass"] = "IPF.Note";
				return field;
			}

			/// <summary>A mail's fields from its headers.</summary>
			public static Field Mail(string mail)
			{
				Field field = new Field();
				field._values["item:ItemClass"] = "IPM.Note";
				field._values["item:DateTimeReceived"] = File.GetLastWriteTimeUtc(mail).ToString("yyyy-MM-ddTHH:mm:ssZ");
				field._values["message:IsRead"] = mail.EndsWith(".read.eml", StringComparison.Ordinal) ? "true" : "false";
				using (StreamReader reader = new StreamReader(mail))
				{
					string line;
					string header = null;
					while ((line = reader.ReadLine()) != null && line.Length != 0)
					{
						if ((line[0] == ' ' || line[0] == '\t') && header != null)
							continue;
						int colon = line.IndexOf(':');
						header = colon < 0 ? null : line.Substring(0, colon).ToLowerInvariant();
						if (header == "subject" && !field._values.ContainsKey("item:Subject"))
							field._values["item:Subject"] = line.Substring(colon + 1).Trim();
						else if (header == "from" && !field._values.ContainsKey("message:From"))
							field._values["message:From"] = line.Substring(colon + 1).Trim();
					}
				}
				return field;
			}

			public string Get(string uri)
			{
				string value;
				return _values.TryGetValue(uri, out value) ? value : "";
			}

			public bool Has(string uri)
			{
				return _values.ContainsKey(uri);
			}
		}

		/// <summary>Whether the field values meet the restriction's expression (And, Or, Not, Contains, IsEqualTo and the comparisons, Exists).</summary>
		private static bool Matches(XmlElement expression, Field field)
		{
			List<XmlElement> operands = expression.ChildNodes.OfType<XmlElement>().ToList();
			string uri = operands.Count == 0 ? null : operands[0].GetAttribute("FieldURI");
			// an extended property (or a field the stand-in does not keep) is not set on the store's mails and folders
			bool known = uri != null && field.Has(uri);
			string value = known ? field.Get(uri) : null;
			string constant = operands.Count == 0 ? null : ((XmlElement)(expression.SelectSingleNode("t:Constant", _namespaces)
				?? expression.SelectSingleNode("t:FieldURIOrConstant/t:Constant", _namespaces)))?.GetAttribute("Value");
			switch (expression.LocalName)
			{
				case "And":
					return operands.All(operand => Matches(operand, field));
				case "Or":
					return operands.Any(operand => Matches(operand, field));
				case "Not":
					return !Matches(operands[0], field);
				case "Exists":
					return known;
				case "Contains":
					if (!known)
						return false;
					bool ignoreCase = expression.GetAttribute("ContainmentComparison").Contains("IgnoreCase");
					StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
					switch (expression.GetAttribute("ContainmentMode"))
					{
						case "FullString":
							return string.Equals(value, constant, comparison);
						case "Prefixed":
							return value.StartsWith(constant, comparison);
						default:
							return value.IndexOf(constant, comparison) >= 0;
					}
				case "IsEqualTo":
					return known && Compare(value, constant) == 0;
				case "IsNotEqualTo":
					return !known || Compare(value, constant) != 0;
				case "IsLessThan":
					return known && Compare(value, constant) < 0;
				case "IsLessThanOrEqualTo":
					return known && Compare(value, constant) <= 0;
				case "IsGreaterThan":
					return known && Compare(value, constant) > 0;
				case "IsGreaterThanOrEqualTo":
					return known && Compare(value, constant) >= 0;
				default:
					throw new NotSupportedException("the stand-in does not evaluate " + expression.LocalName);
			}
		}

		/// <summary>Compares dates as dates, other values as texts (ignoring case).</summary>
		private static int Compare(string value, string constant)
		{
			DateTime first, second;
			if (DateTime.TryParse(value, out first) && DateTime.TryParse(constant, out second))
				return first.ToUniversalTime().CompareTo(second.ToUniversalTime());
			return string.Compare(value, constant, StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
