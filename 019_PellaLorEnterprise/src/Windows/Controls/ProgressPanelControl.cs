using System.Drawing;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// The wizard's list of its steps down its left side: an entry per page, its sub-pages indented below it, the step
	/// shown now in bold.
	/// </summary>
	public class ProgressPanelControl : Panel
	{
		private const int EntryHeight = 20;
		private Color _entryBackColor = SystemColors.Control;
		private Color _entryForeColor = SystemColors.ControlText;

		public Color EntryBackColor
		{
			get { return _entryBackColor; }
			set { _entryBackColor = value; }
		}

		public Color EntryForeColor
		{
			get { return _entryForeColor; }
			set { _entryForeColor = value; }
		}

		public void AddEntry(string label)
		{
			Add(label, 0);
		}

		public void AddSubEntry(string label)
		{
			Add(label, 15);
		}

		private void Add(string label, int indent)
		{
			Label entry = new Label();
			entry.Text = label;
			entry.BackColor = _entryBackColor;
			entry.ForeColor = _entryForeColor;
			entry.SetBounds(indent, Controls.Count * EntryHeight, Width - indent, EntryHeight);
			Controls.Add(entry);
			Height = Controls.Count * EntryHeight;
		}

		/// <summary>Marks the entry with the label as the step shown now (the first that has it).</summary>
		public void SelectEntry(string label)
		{
			bool found = false;
			foreach (Control entry in Controls)
			{
				bool selected = !found && entry.Text == label;
				found |= selected;
				entry.Font = new Font(Font, selected ? FontStyle.Bold : FontStyle.Regular);
			}
		}
	}
}
