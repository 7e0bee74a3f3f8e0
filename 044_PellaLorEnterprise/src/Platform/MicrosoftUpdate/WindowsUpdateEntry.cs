/*
 * Holds one update's title, severity, support link and description, with versioned binary
 * serialization through the Settings callbacks and JSON output. The SupportUrl getter rewrites
 * generic support-site links into knowledge-base article links, using a KB number found in the
 * title, while the stored value stays unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate
{
	[Serializable]
	public sealed class WindowsUpdateEntry : Settings, IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		const uint VERSION = 1;

		string _title;
		string _severity;
		string _supportUrl;
		string _description;

		public WindowsUpdateEntry()
		{
		}

		private WindowsUpdateEntry(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The field order here must match DeserializeObjectDataCallback.
		/// </summary>
		public override void SerializeObjectDataCallback(
			SerializationWriter writer
			)
		{
			writer.Write(_title);
			writer.Write(_severity);
			writer.Write(_supportUrl);
			writer.Write(_description);
		}

		public override void DeserializeObjectDataCallback(
			SerializationReaderProxy reader,
			uint version
			)
		{
			// Data of any other version leaves all four fields null.
			if (version == 1)
			{
				_title = reader.ReadString();
				_severity = reader.ReadString();
				_supportUrl = reader.ReadString();
				_description = reader.ReadString();
			}
		}

		public string Title
		{
			get
			{
				return (_title);
			}
			set
			{
				_title = value;
			}
		}

		public string Severity
		{
			get
			{
				return (_severity);
			}
			set
			{
				_severity = value;
			}
		}

		/// <summary>
		/// Reading may return a rewritten link while setting stores the raw value, so a read after
		/// a write can differ.
		/// </summary>
		public string SupportUrl
		{
			get
			{
				return (FormatSupportUrl());
			}
			set
			{
				_supportUrl = value;
			}
		}

		public string Description
		{
			get
			{
				return (_description);
			}
			set
			{
				_description = value;
			}
		}

		public override uint Version
		{
			get
			{
				return (VERSION);
			}
		}

		private string FormatSupportUrl()
		{
			if (_title != null &&
				_supportUrl != null)
			{
				try
				{
					string kbaNo;
					if (Functions.StringCompareIgnoreCase(_supportUrl, "http://support.microsoft.com") ||
						Functions.StringCompareIgnoreCase(_supportUrl, "http://support.microsoft.com/"))
					{
						if (TryExtractKnowledgeArticleNumber(_title, out kbaNo))
						{
							// The bare host gets a slash added and the form with a trailing slash
							// does not, so both give ".../kb/N".
							return (_supportUrl + (Functions.StringEndsWith(_supportUrl, "/", false) ? string.Empty : "/") + "kb/" + kbaNo);
						}
					}
					else if (Functions.StringStartsWith(_supportUrl, "http://support.microsoft.com/?LN=", true))
					{
						if (TryExtractKnowledgeArticleNumber(_title, out kbaNo))
						{
							return ("http://support.microsoft.com/kb/" + kbaNo);
						}
					}
				}
				catch
				{
					//
					// This opperation should only be used to beautify the user interface,
					// we cannot afford to end up in the outer exception handler.
					//
				}
			}
			return (_supportUrl);
		}

		private static bool TryExtractKnowledgeArticleNumber(
			string title,
			out string articleNumber
			)
		{
			// The lazy prefix finds the first "KB" followed directly by digits, in either case,
			// and the greedy group takes all of its digits. For example, "KB5001 and KB6002" gives
			// "5001", while "KB 12" does not match.
			Regex regex = new Regex(@".*?KB([0-9]+).*", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);
			Match match = regex.Match(title);
			if (match.Success)
			{
				articleNumber = match.Groups[1].Value;
				return (true);
			}
			else
			{
				articleNumber = null;
				return (false);
			}
		}

		#region IJSONWritableObject Members

		public void JsonSerialize(
			JsonWriter writer
			)
		{
			// SupportUrl goes through the property, so JSON carries the rewritten link, while the
			// other values are the raw fields.
			writer.Serialize(
				writer.CreateAttributeSerializer("Title", _title, true),
				writer.CreateAttributeSerializer("Severity", _severity, true),
				writer.CreateAttributeSerializer("SupportUrl", SupportUrl, true),
				writer.CreateAttributeSerializer("Description", _description, true)
				);
		}

		#endregion
	}
}
