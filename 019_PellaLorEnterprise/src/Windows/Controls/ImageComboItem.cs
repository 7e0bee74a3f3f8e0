using System.Drawing;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// An entry of an <see cref="ImageCombo"/>: its text, the index of its image in the box's image list (-1: none), its
	/// colour (Transparent: the box's), whether it is marked (drawn bold), and the value it stands for.
	/// </summary>
	public class ImageComboItem
	{
		private string _text;
		private int _imageIndex = -1;
		private bool _mark;
		private Color _foreColor = Color.FromKnownColor(KnownColor.Transparent);
		private string _itemValue;

		public ImageComboItem(string text, int imageIndex, bool mark)
		{
			_text = text;
			_imageIndex = imageIndex;
			_mark = mark;
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public int ImageIndex
		{
			get { return _imageIndex; }
			set { _imageIndex = value; }
		}

		public bool Mark
		{
			get { return _mark; }
			set { _mark = value; }
		}

		public Color ForeColor
		{
			get { return _foreColor; }
			set { _foreColor = value; }
		}

		public string ItemValue
		{
			get { return _itemValue; }
			set { _itemValue = value; }
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
