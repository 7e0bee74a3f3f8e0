using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// A page of the post-installation wizard: a user control with its sub-pages (each a label in the wizard's progress
	/// list and a header above the page), the data the pages share, and the steps the wizard asks of it (show, next,
	/// back, skip, its work). A page does what it overrides; the rest passes.
	/// </summary>
	public class BaseControl : UserControl, IInstallation
	{
		/// <summary>A sub-page: its label in the progress list and the header shown above it.</summary>
		public class SubPage
		{
			private readonly string _label;
			private readonly string _header;

			public SubPage(string label, string header)
			{
				_label = label;
				_header = header;
			}

			public string Label
			{
				get { return _label; }
			}

			public string Header
			{
				get { return _header; }
			}
		}

		protected StringDictionary _sharedData;
		protected int _currentPage;
		private readonly ArrayList _subPages = new ArrayList();
		private Control _focusControl;

		protected BaseControl()
		{
		}

		public BaseControl(ref StringDictionary sharedData)
		{
			_sharedData = sharedData;
		}

		/// <summary>Gets the page's sub-pages, in order.</summary>
		public ArrayList SubPages
		{
			get { return _subPages; }
		}

		/// <summary>Gets the sub-page shown now.</summary>
		public SubPage CurrentSubPage
		{
			get { return _subPages.Count == 0 ? new SubPage(Name, Name) : (SubPage)_subPages[Math.Min(_currentPage, _subPages.Count - 1)]; }
		}

		/// <summary>Gets the header of the sub-page shown now.</summary>
		public string HeaderLabel
		{
			get { return CurrentSubPage.Header; }
		}

		public Control FocusControl
		{
			get { return _focusControl; }
			set { _focusControl = value; }
		}

		protected void AddSubPage(string label, string header)
		{
			_subPages.Add(new SubPage(label, header));
		}

		/// <summary>Shows the sub-page with the given index.</summary>
		protected virtual void SetSubPage(int index)
		{
			_currentPage = index;
		}

		public virtual void Prepare_Show()
		{
		}

		public virtual void Prepare_Hide()
		{
		}

		public virtual void Prepare_Back()
		{
		}

		public virtual bool CanSkip()
		{
			return false;
		}

		public virtual void InitializeBase()
		{
		}

		public virtual bool DoWork()
		{
			return true;
		}

		/// <summary>Runs the page's work; the wizard learns of its start and end through the delegates.</summary>
		public virtual void DoWork(ref BeginWorkDelegate beginDelegate, ref FinishedWorkDelegate endDelegate)
		{
			beginDelegate();
			endDelegate(DoWork());
		}

		public virtual bool Next()
		{
			return ValidateData();
		}

		public virtual bool Back()
		{
			return true;
		}

		public virtual bool IsFinished()
		{
			return true;
		}

		public virtual bool ValidateData()
		{
			return true;
		}
	}
}
