using System;
using System.Drawing;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls.BalloonTip
{
	/// <summary>The corner of its parent that a <see cref="MessageBalloon"/> points at.</summary>
	public enum BalloonAlignment
	{
		TopLeft,
		TopMiddle,
		TopRight,
		LeftMiddle,
		RightMiddle,
		BottomLeft,
		BottomMiddle,
		BottomRight
	}

	/// <summary>The icon in the title of a <see cref="MessageBalloon"/>.</summary>
	public enum TooltipIcon
	{
		None = 0,
		Info = 1,
		Warning = 2,
		Error = 3
	}

	/// <summary>
	/// A balloon with a title and a text that points at a control: shown by setting its <see cref="Parent"/> (the control
	/// it points at), hidden with <see cref="Hide"/>. Drawn through a tool tip of that control.
	/// </summary>
	public class MessageBalloon : IDisposable
	{
		private readonly ToolTip _toolTip = new ToolTip();
		private Control _parent;

		public MessageBalloon()
		{
			_toolTip.IsBalloon = true;
		}

		public string Title { get; set; }

		public string Text { get; set; }

		public TooltipIcon TitleIcon { get; set; }

		public BalloonAlignment Align { get; set; }

		public bool CenterStem { get; set; }

		public bool UseAbsolutePositioning { get; set; }

		/// <summary>Gets or sets the control the balloon points at; setting it shows the balloon there.</summary>
		public Control Parent
		{
			get { return _parent; }
			set
			{
				_parent = value;
				if (_parent != null)
				{
					Show();
				}
			}
		}

		private void Show()
		{
			_toolTip.ToolTipTitle = Title ?? "";
			_toolTip.ToolTipIcon = (ToolTipIcon)TitleIcon;
			int x = Align.ToString().EndsWith("Left") ? 0 : Align.ToString().EndsWith("Right") ? _parent.Width : _parent.Width / 2;
			int y = Align.ToString().StartsWith("Top") ? 0 : Align.ToString().StartsWith("Bottom") ? _parent.Height : _parent.Height / 2;
			_toolTip.Show(Text ?? "", _parent, x, y);
		}

		public void Hide()
		{
			if (_parent != null)
			{
				_toolTip.Hide(_parent);
			}
		}

		public void Dispose()
		{
			_toolTip.Dispose();
		}
	}
}
