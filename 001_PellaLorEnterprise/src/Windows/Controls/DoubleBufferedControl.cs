using System;
using System.Drawing;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	#region Documentation Comment

	/// <summary>
	/// Base class for double-buffered user controls.
	/// Initially made for TxtFilterCreatorBitmapEditor.
	///  
	///    DoubleBufferedControl 
	///           provides
	///               - CreationWindow
	///               - OnResize
	///           for
	///               BufferImage - a Bitmap storage for the draw background
	///               BufferGraphics - a Graphics-access for the BufferImage
	///  
	///    User controls must implement the method:
	///               OnBufferPaint
	///           this method paints in the BufferImage
	///           and also updates the width and height variables.
	///  
	///    DoubleBufferedControl 
	///           provides
	///               OnPaint
	///               
	///           which draws the BufferImage with the given width and height.
	/// </summary>

	#endregion

	public abstract class DoubleBufferedControl : System.Windows.Forms.Control
	{
		// A storage for background bitmap.
		private Bitmap BackBuffer;
		// A access to the background bitmap graphics.
		private Graphics BufferGraphics;

		/// <summary>
		/// These null constants mark the buffer and its Graphics as released.
		/// </summary>
		private const Bitmap NO_BACK_BUFFER = null;
		private const Graphics NO_BUFFER_GRAPHICS = null;

		/// <summary>
		/// A virtual class to be implemented by re-using class.
		/// Allows painting in
		///       BackBuffer.bitmap and BufferGraphics
		/// </summary>
		/// <param name="g">The graphics where to paint</param>
		/// <param name="width">The width of image</param>
		/// <param name="height">The height of image</param>
		protected abstract void OnBufferPaint(Graphics g, out int width, out int height);

		public DoubleBufferedControl()
		{
			InitializeComponent();

			// A 1x1 buffer exists from construction, so OnPaint has a target even before the first
			// resize.
			BackBuffer = new Bitmap(1, 1);
			BufferGraphics = Graphics.FromImage(BackBuffer);
		}

		/// <summary>
		/// Set the backcolor and turn on/off style for
		/// transparent backgrounds.
		/// </summary>
		public override System.Drawing.Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				if (BackColor == Color.Transparent)
				{			
					/// 
					/// I suspect ControlStyles.Opaque breaks transparency.
					/// More testing is needed. We have not needed it so far.
					/// 
					SetStyle(
										ControlStyles.UserPaint |
										ControlStyles.SupportsTransparentBackColor |
										ControlStyles.AllPaintingInWmPaint,
										true);
				}
				else
				{
					// Switching away from Transparent does not clear SupportsTransparentBackColor
					// once it has been set.
					SetStyle(
										ControlStyles.UserPaint |
										ControlStyles.AllPaintingInWmPaint,
										true);
				}
			}
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// DoubleBufferedControl
			//
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Override OnResize to allow Bitmap backbuffer resize.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// The old bitmap and its Graphics are released before a new pair is made at the
			// current client size, so each resize replaces the buffer rather than adding to it.
			MemoryCleanup(null, EventArgs.Empty);

			int width, height;

			width = ClientRectangle.Width;
			height = ClientRectangle.Height;

			/// 
			/// if the control height, width something zero
			/// then we cannot draw anything into the BackBuffer.
			/// 
			if (width <=0)
			{
				width = 1;
			}
			if (height <= 0)
			{
				height = 1;
			}

			/// 
			/// Create a background bitmap and 
			/// graphics for drawing it.
			/// 
			BackBuffer = new Bitmap(width, height);
			BufferGraphics = (Graphics)Graphics.FromImage(BackBuffer);

			/// 
			/// Repaint.
			/// 
			Refresh();
		}

		/// <summary>
		/// Release the BackBuffer memory.
		/// </summary>
		private void MemoryCleanup(object sender, EventArgs e)
		{
			if (BufferGraphics != null)
			{
				BufferGraphics.Dispose();
				BufferGraphics = NO_BUFFER_GRAPHICS;
			}

			if (BackBuffer != null)
			{
				BackBuffer.Dispose();
				BackBuffer = NO_BACK_BUFFER;
			}
		}


		/// <summary>
		/// Return a graphics to the cached image from custome paint event.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			int width, height;

			// The width and height returned are not used. The whole buffer is drawn unscaled at
			// the origin.
			OnBufferPaint(BufferGraphics, out width, out height);

			pe.Graphics.DrawImageUnscaled(BackBuffer, 0, 0);
		}

		/// <summary>
		/// Release graphics and bitmap as we are completed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				// The buffers are released only on explicit disposal, not from a finalizer.
				MemoryCleanup(null, EventArgs.Empty);
			}
			base.Dispose( disposing );
		}
	}
}
