using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using PellaLor.Enterprise.Windows.Controls;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// A page of the post-installation wizard: a user control with its header, its sub-pages (each a label in the
	/// wizard's progress list and a description under the header) and their tabs (shown where <see cref="UseTabs"/>),
	/// the data the pages share, a wait window for long steps, and the steps the wizard asks of it (show, next, back,
	/// skip, its work). A page does what it overrides; the rest passes.
	/// </summary>
	public class BaseControl : UserControl, IInstallation
	{
		/// <summary>A sub-page: its label in the progress list and the description shown under the page's header.</summary>
		public class SubPage
		{
			private readonly string _label;
			private readonly string _description;

			public SubPage(string label, string description)
			{
				_label = label;
				_description = description;
			}

			public string Label
			{
				get { return _label; }
			}

			public string Description
			{
				get { return _description; }
			}
		}

		protected StringDictionary _sharedData;
		private int _currentSubPageIndex;
		private readonly ArrayList _subPages = new ArrayList();
		private readonly TabControl _tabs = new TabControl();
		private bool _useTabs;
		private string _headerLabel;
		private Control _focusControl;
		private WaitForm _waitForm;

		/// <summary>Makes a page of the size of the wizard's page panel, which shows one page at a time.</summary>
		protected BaseControl()
		{
			Size = new System.Drawing.Size(470, 376);
		}

		public BaseControl(ref StringDictionary sharedData) : this()
		{
			_sharedData = sharedData;
		}

		/// <summary>Gets the page's sub-pages, in order.</summary>
		public ArrayList SubPages
		{
			get { return _subPages; }
		}

		/// <summary>Gets the data the wizard's pages share (the service account's name, password and domain ...).</summary>
		public StringDictionary SharedData
		{
			get { return _sharedData; }
		}

		/// <summary>Gets the sub-page shown now.</summary>
		public SubPage CurrentSubPage
		{
			get { return _subPages.Count == 0 ? new SubPage(Name, "") : (SubPage)_subPages[Math.Min(_currentSubPageIndex, _subPages.Count - 1)]; }
		}

		/// <summary>Gets or sets the page's header, which the wizard shows above it.</summary>
		public string HeaderLabel
		{
			get { return _headerLabel; }
			set { _headerLabel = value; }
		}

		/// <summary>Gets or sets whether the sub-pages are shown as tabs across the page's top (the wizard lists them instead).</summary>
		public bool UseTabs
		{
			get { return _useTabs; }
			set
			{
				_useTabs = value;
				if (_useTabs && !Controls.Contains(_tabs))
				{
					_tabs.SetBounds(0, 0, Width, 35);
					Controls.Add(_tabs);
				}
				else if (!_useTabs)
				{
					Controls.Remove(_tabs);
				}
			}
		}

		protected void AddTab(string text)
		{
			_tabs.TabPages.Add(text);
		}

		protected void SetSelected(int index)
		{
			if (index < _tabs.TabCount)
			{
				_tabs.SelectedIndex = index;
			}
		}

		/// <summary>Shows a window with the message while the page works on the wizard's thread.</summary>
		protected void ShowWaitForm(string message)
		{
			HideWaitForm();
			_waitForm = new WaitForm(Text);
			_waitForm.Message = message;
			_waitForm.Show(this);
			_waitForm.Refresh();
			Application.DoEvents();
		}

		protected void HideWaitForm()
		{
			if (_waitForm != null)
			{
				_waitForm.Dispose();
				_waitForm = null;
			}
		}

		/// <summary>Shows the wait window without an owner, so that the wizard's window may be used meanwhile.</summary>
		protected void ShowWaitFormFree(string message)
		{
			HideWaitForm();
			_waitForm = new WaitForm(Text);
			_waitForm.Message = message;
			_waitForm.Show();
			_waitForm.Refresh();
			Application.DoEvents();
		}

		protected void HideWaitFormFree()
		{
			HideWaitForm();
		}

		public Control FocusControl
		{
			get { return _focusControl; }
			set { _focusControl = value; }
		}

		protected void AddSubPage(string label, string description)
		{
			_subPages.Add(new SubPage(label, description));
		}

		/// <summary>Makes the sub-page with the given index the one shown now.</summary>
		protected virtual void SetSubPage(int index)
		{
			_currentSubPageIndex = index;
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
