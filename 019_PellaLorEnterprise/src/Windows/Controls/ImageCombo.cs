/*
 * A combo box that draws each of its own items, with an image from its ImageList and text shifted
 * right by the image width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
  /// <summary>
  /// A ComboBox subclass that draws an image beside each of its items.
  /// </summary>
  public class ImageCombo : ComboBox
  {
    private ImageList imgs = new ImageList();

    /// <summary>
    /// Constructor.
    /// </summary>
    public ImageCombo()
    {
      DrawMode = DrawMode.OwnerDrawFixed;
    }

    /// <summary>
    /// A list of images for the items.
    /// </summary>
    public ImageList ImageList
    {
      get
      {
        return this.imgs;
      }

      set
      {
        this.imgs = value;
      }
    }


    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      e.DrawBackground();
      e.DrawFocusRectangle();

      // A negative index means the edit portion itself is being drawn, so the control's Text is
      // shown.
      if (e.Index < 0 ) 
      {
        e.Graphics.DrawString(this.Text, e.Font, new SolidBrush(e.ForeColor),e.Bounds.Left + this.imgs.ImageSize.Width, e.Bounds.Top);
      }
      else if ( this.Items[e.Index].GetType() == typeof(ImageComboItem))
      {
        ImageComboItem item = (ImageComboItem)this.Items[e.Index];
				// An item ForeColor of Transparent means the default colour is used; Mark switches
				// the text to bold.
				Color textColor = ( item.ForeColor != Color.FromKnownColor(KnownColor.Transparent) ) ? item.ForeColor : e.ForeColor;
				Font textFont = item.Mark ? new Font(e.Font, FontStyle.Bold) : e.Font;
        // The text keeps the same offset even when there is no image, so item texts line up in one
        // column.
        if (item.ImageIndex != -1)
        {
          ImageList.Draw(e.Graphics,e.Bounds.Left,e.Bounds.Top,item.ImageIndex);
          e.Graphics.DrawString(item.Text,textFont,new SolidBrush(textColor),e.Bounds.Left + this.imgs.ImageSize.Width, e.Bounds.Top);
        } 
        else
        {
          e.Graphics.DrawString(item.Text,textFont,new SolidBrush(textColor),e.Bounds.Left + this.imgs.ImageSize.Width, e.Bounds.Top);
        }
      }
      else
      {
        // The exact type is compared, so any other object, including a subclass of ImageComboItem,
        // is drawn via ToString in the default font and colour.
        e.Graphics.DrawString(this.Items[e.Index].ToString(),e.Font,new SolidBrush(e.ForeColor),e.Bounds.Left + this.imgs.ImageSize.Width, e.Bounds.Top);
        
      }

      base.OnDrawItem(e);
    }
  }
}
