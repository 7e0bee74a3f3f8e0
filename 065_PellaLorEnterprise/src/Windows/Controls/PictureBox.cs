using System.Drawing;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// Control that paints an image with a configurable alignment.
	/// </summary>
	public class PictureBox : Control
	{
		private HorizontalAlignmentEnum _horizontalAlignment = HorizontalAlignmentEnum.Center;
		private VerticalAlignmentEnum _verticalAlignment = VerticalAlignmentEnum.Center;
		private Image				 _image	= null;


		public Image Image
		{
			get { return _image; }
			set { _image = value; Invalidate(); }
		}

		public HorizontalAlignmentEnum HorizontalAlignment
		{
			get { return _horizontalAlignment; }
			set { _horizontalAlignment = value; Invalidate(); }
		}

		/// <summary>
		/// Specifies the vertical alignment of the picture
		/// </summary>
		public VerticalAlignmentEnum VerticalAlignment
		{
			get { return _verticalAlignment; }
			set { _verticalAlignment = value; Invalidate(); }
		}
        
        public PictureBox()
		{
			// set the user-painted and transparent background flags
			SetStyle(ControlStyles.UserPaint| ControlStyles.AllPaintingInWmPaint|ControlStyles.SupportsTransparentBackColor, true);
        }
		

		public override Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}

		/// <summary>
		/// Draw the image
		/// </summary>
		/// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
			// Paints only the background instead of calling base.OnPaint, so a transparent or set
			// BackColor shows behind the image.
			base.OnPaintBackground(e);

			if (_image != null)
			{
				int x = 0;
				int y = 0;
				int width  = _image.Width;
				int height = _image.Height;

				// Calculate where the top left corner of the image should be
				if (_horizontalAlignment == HorizontalAlignmentEnum.Center)
				{
					// For example, a 100-pixel-wide client and a 40-pixel-wide image give x = 30.
					// An image wider than the client gives a negative x, which is clamped to 0
					// below.
					x = (ClientRectangle.Width-width)/2;
				}
				else if (_horizontalAlignment == HorizontalAlignmentEnum.Left)
				{
					x = 0;
				}
				else if (_horizontalAlignment == HorizontalAlignmentEnum.Right)
				{
					x = ClientRectangle.Width - width;
				}
				else if (_horizontalAlignment == HorizontalAlignmentEnum.Fill)
				{
					x = 0;
					// Fill stretches the image to the client width without keeping its aspect
					// ratio.
					width = ClientRectangle.Width;
				}

				if (_verticalAlignment == VerticalAlignmentEnum.Center)
				{
					y = (ClientRectangle.Height-height)/2;
				}
				else if (_verticalAlignment == VerticalAlignmentEnum.Top)
				{
					y = 0;
				}
				else if (_verticalAlignment == VerticalAlignmentEnum.Bottom)
				{
					y = ClientRectangle.Height - height;
				}
				else if (_verticalAlignment == VerticalAlignmentEnum.Fill)
				{
					y = 0;
					height = ClientRectangle.Height;
				}

				// Clamping pins an oversized image to the top-left corner, so its right or bottom
				// edge is cut off instead.
				if (x < 0) 
				{
					x = 0;
				}
				if (y < 0) 
				{
					y = 0;
				}
	
				// Draw the picture
				e.Graphics.DrawImage(_image, x, y, width, height);
			}
		}

		/// <summary>
		/// Enumeration that specifies vertical alignment
		/// </summary>
		public enum VerticalAlignmentEnum: byte
		{
			Top = 0,
			Center = 1,
			Bottom =2,
			Fill = 3
		}

		/// <summary>
		/// Enumeration that specifies horizontal alignment
		/// </summary>
		public enum HorizontalAlignmentEnum: byte
		{
			Left = 0,
			Center =1,
			Right =2,
			Fill =3
		}

		/// <summary>
		/// Disposes the assigned image, so an Image given to this control must not be used
		/// elsewhere after the control is disposed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(_image != null)
			{
				_image.Dispose();
				_image = null;
			}

			base.Dispose( disposing );
		}
	}
}
