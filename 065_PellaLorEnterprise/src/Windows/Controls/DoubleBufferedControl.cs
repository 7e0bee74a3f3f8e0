using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// Provides a lightweight double-buffering mechanism.
	/// </summary>
	public abstract class DoubleBufferedControl : Control
	{
		private const Bitmap NO_BACK_BUFFER = null;
		private const Graphics NO_BUFFER_GRAPHICS = null;

		/// <summary>
		/// Subclasses draw the full frame into the buffer here.
		/// </summary>
		protected abstract void OnBufferPaint( Graphics g, out int width, out int height );
		
		private Bitmap BackBuffer = NO_BACK_BUFFER;						
		private Graphics BufferGraphics = NO_BUFFER_GRAPHICS;
		
		public DoubleBufferedControl()
		{
			this.InitializeComponent();

			// The graphics buffer is initialized to the smallest possible size in the constructor,
			// as a performance optimization.
			this.BackBuffer		= new Bitmap( 1, 1 );
			this.BufferGraphics	= Graphics.FromImage( this.BackBuffer );
		}
		
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;

				// The comparison reads back the stored value, so transparency support is enabled
				// only when base accepted Transparent.
				if ( base.BackColor == Color.Transparent )
				{
					// Transparency -- allow the control to paint with a transparent background.
					base.SetStyle ( ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true );
				}
				else
				{
					// Without transparency -- standard user painting mode.
					base.SetStyle ( ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true );
				}
			}
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DoubleBufferedControl
			// 
			this.ResumeLayout( false );
		}
		
		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );

			// The old buffer and its Graphics must be freed before being replaced, or each resize
			// leaks GDI handles.
			this.MemoryCleanup( null, EventArgs.Empty );

			// Create the correct size graphics buffer.
			int width	= base.ClientRectangle.Width;
			int height	= base.ClientRectangle.Height;

			// A zero or negative client size (e.g. minimized) is clamped to 1x1, since Bitmap
			// rejects non-positive dimensions.
			if ( width <= 0 ) width = 1;
			if ( height <= 0 ) height = 1;

			this.BackBuffer = new Bitmap( width, height );
			this.BufferGraphics = Graphics.FromImage( this.BackBuffer );
			
			this.Refresh();
		}

		private void MemoryCleanup( object sender, EventArgs e )
		{
			// Graphics is released before the Bitmap it draws on, and both fields are nulled so a
			// second call does nothing.
			if ( this.BufferGraphics != NO_BUFFER_GRAPHICS )
			{
				this.BufferGraphics.Dispose();
				this.BufferGraphics = NO_BUFFER_GRAPHICS;
			}

			if ( this.BackBuffer != NO_BACK_BUFFER )
			{
				this.BackBuffer.Dispose();
				this.BackBuffer = NO_BACK_BUFFER;
			}
		}
		
		protected override void OnPaint( PaintEventArgs pe )
		{
			// Call our custom paint event.
			int width;
			int height;

			// The width and height reported by the subclass are discarded; the whole buffer is
			// always copied at its origin.
			this.OnBufferPaint( this.BufferGraphics, out width, out height );
					
			// Transfer the back buffer to the screen.
			pe.Graphics.DrawImageUnscaled( this.BackBuffer, 0, 0 );
		}
		

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				this.MemoryCleanup( null, EventArgs.Empty );
			}
			
			base.Dispose( disposing );
		}
	}
}
