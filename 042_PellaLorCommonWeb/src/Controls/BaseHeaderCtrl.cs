/*
 * Collects head-section resources (external script and stylesheet URLs, inline script blocks and
 * inline style sections) and writes them after fixed title and meta tags when rendered. Each Add
 * method creates its collection on first use and ignores a key that is already present, so the
 * first registration of a key wins. At render time stylesheets come first. If OutputJavaScript is
 * set, a small client-side dispatcher follows, then the external scripts in insertion order, then
 * one combined inline block ordered by each entry's index.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;

#endregion

namespace PellaLor.Common.Web.Controls
{
	public class BaseHeaderCtrl : Control
	{
		#region Data Structures (Fields)

		/// <summary>
		/// Key/URL pairs; the key serves only to reject duplicates, and only the URL is rendered.
		/// </summary>
		private List<IPair<string, string>> _javaScriptExternal;
		private List<IPair<string, string>> _cssExternal;
		/// <summary>
		/// Key, script body with its wrapper stripped, and sort index.
		/// </summary>
		private List<Triplet<string, string, int>> _javaScriptInternal;
		/// <summary>
		/// Key to CSS text; every section is written inside one shared style element.
		/// </summary>
		private HybridDictionary _styleSheets;
		/// <summary>
		/// Defaults to the product name; Render appends a fixed suffix to it.
		/// </summary>
		private string _title = EnvironmentEx.ProductName;
		private string _favIconUrl = string.Empty;
		private bool _outputJavaScript = true;

		#endregion

		#region Constructors

		protected BaseHeaderCtrl()
		{
		}

		#endregion

		#region Properties

		public string FavIconUrl
		{
			get { return _favIconUrl; }
			set { _favIconUrl = value; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public bool OutputJavaScript
		{
			get { return _outputJavaScript; }
			set { _outputJavaScript = value; }
		}

		protected List<IPair<string, string>> JavaScriptExternal
		{
			get { return _javaScriptExternal; }
		}

		protected List<IPair<string, string>> CssExternal
		{
			get { return _cssExternal; }
		}

		protected List<Triplet<string, string, int>> JavaScriptInternal
		{
			get { return _javaScriptInternal; }
		}

		protected HybridDictionary StyleSheets
		{
			get { return _styleSheets; }
		}

		#endregion

		#region Methods (Functions)

		/// <summary>
		/// Linear scan by key; it returns false while no block has been added yet.
		/// </summary>
		public bool IsScriptBlockRegistered (string key)
		{
			if (_javaScriptInternal != null)
			{
				foreach (Triplet<string, string, int> javaScript in _javaScriptInternal)
				{
					if (javaScript.First == key)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void AddScriptBlock(string key, string code)
		{
			// int.MinValue sorts ahead of any explicit index, so unindexed blocks come first.
			// List.Sort is not stable, so blocks that share an index may not keep their insertion
			// order.
			AddScriptBlock(key, code, int.MinValue);
		}

		public void AddScriptBlock(string key, string code, int index)
		{
			if (_javaScriptInternal == null)
			{
				_javaScriptInternal = new List<Triplet<string, string, int>>();
			}
			foreach (Triplet<string, string, int> javaScript in _javaScriptInternal)
			{
				if (javaScript.First == key)
				{
					return;
				}
			}
			// Functions.Replace is given pairs that map the script-tag-and-comment prefix and
			// suffix to empty strings. A block built with the same wrapper as Accordion's script
			// can therefore be merged into Render's single script element.
			_javaScriptInternal.Add(new Triplet<string, string, int>(key, Functions.Replace(code, new Pair<string, string>("<script type=\"text/javascript\">\n<!--\n", ""), new Pair<string, string>("\n// -->\n</script>", "")), index));
		}

		public void AddJavaScriptSource (string key, string url)
		{
			if (_javaScriptExternal == null)
			{
				_javaScriptExternal = new List<IPair<string, string>>();
			}
			foreach (IPair<string, string> javaScript in _javaScriptExternal)
			{
				if (javaScript.First == key)
				{
					return;
				}
			}
			_javaScriptExternal.Add(new Pair<string, string>(key, url));
		}

		public void AddCssSource (string key, string url)
		{
			if (_cssExternal == null)
			{
				_cssExternal = new List<IPair<string, string>>();
			}
			foreach (IPair<string, string> cexternal in _cssExternal)
			{
				if (cexternal.First == key)
				{
					return;
				}
			}
			_cssExternal.Add(new Pair<string, string>(key, url));
		}

		/// <summary>
		/// Same first-key-wins rule, checked with HybridDictionary.Contains; a second section under
		/// an existing key is silently dropped.
		/// </summary>
		public void AddStyleSheetSection(string key, string styleSheet)
		{
			if (_styleSheets == null)
			{
				_styleSheets = new HybridDictionary();
			}
			if (_styleSheets.Contains(key) == false)
			{
				_styleSheets.Add(key, styleSheet);
			}
		}

		#endregion

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// View state is turned off; the collections are plain fields that are refilled on each
			// request rather than carried across postbacks.
			EnableViewState = false;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("<title>" + Title + " - Powered by PellaLor</title>" +
				"<meta http-equiv=\"X-UA-Compatible\" content=\"IE=7\"></meta>" +
				"<meta http-equiv=\"Content-Type\" content=\"application/xhtml+xml;charset=utf-8\"></meta>" +
				"<meta http-equiv=\"Content-Scripts-Type\" content=\"text/javascript\"></meta>" +
				"<meta http-equiv=\"Content-Style-Type\" content=\"text/css\"></meta>" +
				"<meta name=\"MSSmartTagsPreventParsing\" content=\"true\"></meta>" +
				"<meta name=\"robots\" content=\"NOINDEX, NOFOLLOW\"></meta>");

			// Favicon links are written only when a URL has been set; the empty default skips
			// them.
			if (string.IsNullOrEmpty(FavIconUrl) == false)
			{
				writer.WriteLine("<link rel=\"shortcut icon\" href=\"" + FavIconUrl + "\" type=\"image/x-icon\"></link>" +
					 "<link rel=\"icon\" href=\"" + FavIconUrl + "\" type=\"image/x-icon\"></link>");
			}

			if (CssExternal != null)
			{
				foreach (IPair<string, string> css in CssExternal)
				{
					writer.WriteLine("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + ASPNetHelper.XHTML_UrlEncode(css.Second) + "\"></link>");
				}
			}

			if (StyleSheets != null)
			{
				writer.WriteLine("<style type=\"text/css\">");
				foreach (string styleSheet in StyleSheets.Values)
				{
					writer.WriteLine(styleSheet);
				}
				writer.WriteLine("</style>");
			}

			if (OutputJavaScript == true)
			{
				// Client-side queue. AddCodeDispatch pushes a {Code, Timeout} entry, sorts the
				// queue by Timeout and pumps it. The pump evals zero-timeout entries at once. For
				// the first nonzero entry it schedules the code with setTimeout, subtracts that
				// delay from every remaining entry (floored at 0) and stops; the pump resumes
				// after the scheduled code runs. Example: entries at 0, 100 and 250 ms run the
				// first immediately, the second after 100 ms, and the third 150 ms after that, 250
				// ms in total.
				writer.WriteLine("<script type=\"text/javascript\">" +
					"\n<!--" +
					"\nvar _dispatchArray = new Array(0);" +
						"function CodeDispatchInformation(strCode, timeForExecutionInMillisecs)" +
						"{" +
						"this.Code = strCode;" +
						"this.Timeout = parseInt(parseFloat(timeForExecutionInMillisecs));" +
						"}" +
					"\nfunction AddCodeDispatch(objCodeDispatchInformation)" +
						"{" +
						"_dispatchArray.push(objCodeDispatchInformation);" +
						"_dispatchArray.sort(SortCodeDispatch);" +
						"CodeDispatchPump();" +
						"}" +
					"\nfunction SortCodeDispatch(objCodeDispatchInformation_1, objCodeDispatchInformation_2)" +
						"{" +
						"return ((objCodeDispatchInformation_1.Timeout < objCodeDispatchInformation_2.Timeout) ? -1 : ((objCodeDispatchInformation_1.Timeout > objCodeDispatchInformation_2.Timeout) ? 1 : 0));" +
						"}" +
					"\nfunction CodeDispatchPump()" +
						"{" +
						"var i, obj, n;" +
						"for( i=0; _dispatchArray.length>0; ++i )" +
						"{" +
						"obj = _dispatchArray.shift();" +
						"if( obj.Timeout!=0 )" +
						"{" +
						"setTimeout(obj.Code+';CodeDispatchPump();', obj.Timeout);" +
						"for( n=0; n<_dispatchArray.length; ++n)" +
						"{" +
						"if( _dispatchArray[n].Timeout-obj.Timeout<0 ) _dispatchArray[n].Timeout=0; else _dispatchArray[n].Timeout-=obj.Timeout;" +
						"}" +
						"\nbreak;" +
						"}" +
						" else " +
						"{" +
						"eval(obj.Code);" +
						"}" +
						"}" +
						"}" +
					"\n" +
					"\n// -->" +
					"\n</script>");

				// External scripts are written after the dispatcher, in the order they were added.
				if (JavaScriptExternal != null)
				{
					foreach (IPair<string, string> js in JavaScriptExternal)
					{
						writer.WriteLine("<script type=\"text/javascript\" src=\"" + ASPNetHelper.XHTML_UrlEncode(js.Second) + "\"></script>");
					}
				}

				if (JavaScriptInternal != null && JavaScriptInternal.Count > 0)
				{
					writer.Write("<script type=\"text/javascript\">\n<!--\n");
					// Sorts the stored list in place by index before writing it.
					JavaScriptInternal.Sort((j1, j2) => j1.Third.CompareTo(j2.Third));
					foreach (Triplet<string, string, int> js in JavaScriptInternal)
					{
						writer.WriteLine(js.Second);
					}
					writer.Write("\n// -->\n</script>");
				}
			}

			// Child controls render after all head tags.
			base.Render(writer);
		}
	}
}
