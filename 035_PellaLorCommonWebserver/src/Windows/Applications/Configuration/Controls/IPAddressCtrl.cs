/*
 * Four-box Windows Forms control for entering an IPv4 address, one box per dotted part. On
 * KeyDown, the control records in _keyAllowed whether the key is a digit, arrow, Delete or
 * Backspace. The KeyPress that follows for the same key reads that flag and swallows anything
 * else. The IPAddress property joins the boxes with dots and fills them from a string that passes
 * IPConfig.IsIPAddress.
 */
namespace PellaLor.Common.Webserver.Windows.Applications.Configuration.Controls
{
  using PellaLor.Common.Net;
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  public class IPAddressCtrl : System.Windows.Forms.UserControl
  {
    #region Private Fields
    private TextBox _txtPart1;
    private TextBox _txtPart2;
    private TextBox _txtPart3;
    private TextBox _txtPart4;
    #endregion

    #region constructor
    /// <summary>
    /// Initializes a new instance of the IPAddressCtrl class.
    /// </summary>
    public IPAddressCtrl()
    {
      InitializeComponent();
    }
    #endregion

    #region TextKeyPress
    private void _txtPart_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (!_keyAllowed)
      {
        // Handled keeps the character out of the box; this relies on KeyDown having set the flag
        // for the same key first.
        e.Handled = true;
      }
    }

    private bool _keyAllowed;
    private void _txtPart_KeyDown(object sender, KeyEventArgs e)
    {
      // Reset on every key so a rejected key never inherits permission from the previous one.
      _keyAllowed = false;

      if (((e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
      )
      {
        _keyAllowed = true;
      }
      else if (
              (e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Left) || (e.KeyCode == Keys.Right) ||
              (e.KeyCode == Keys.Delete) || (e.KeyCode == Keys.Back))
      {
        _keyAllowed = true;
      }
    }
    #endregion

    /// <summary>
    /// Clears the user defined IP Address.
    /// </summary>
    public void Clear()
    {
      _txtPart1.Text = _txtPart2.Text = _txtPart3.Text = _txtPart4.Text = String.Empty;
    }

    #region ::IPAddress
    /// <summary>
    /// Gets or sets the IP Address that the website should listen on.
    /// </summary>
    public string IPAddress
    {
      // Empty boxes still produce dots, so four empty boxes give "..."; nothing is validated on
      // read.
      get { return _txtPart1.Text.Trim() + "." + _txtPart2.Text.Trim() + "." + _txtPart3.Text.Trim() + "." + _txtPart4.Text.Trim(); }
      set
      {
        // A value that fails the check is ignored, and the boxes keep their current text.
        if (IPConfig.IsIPAddress(value))
        {
          String[] ipAddressParts = value.Split(new Char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

          _txtPart1.Text = ipAddressParts[0].Trim();
          _txtPart2.Text = ipAddressParts[1].Trim();
          _txtPart3.Text = ipAddressParts[2].Trim();
          _txtPart4.Text = ipAddressParts[3].Trim();
        }
      }
    }
    #endregion ::IPAddress

    #region CodeDOM Generated Code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Each box holds at most three characters and is 41 pixels wide, placed at 47-pixel steps, so
    /// all four fit the 182 by 20 size. All four share the same KeyDown and KeyPress handlers.
    /// </summary>
    private void InitializeComponent()
    {
      this._txtPart1 = new TextBox();
      this._txtPart2 = new TextBox();
      this._txtPart3 = new TextBox();
      this._txtPart4 = new TextBox();

      this.SuspendLayout();

      // 
      // _txtPart1
      // 
      this._txtPart1.Location = new Point(0, 0);
      this._txtPart1.MaxLength = 3;
      this._txtPart1.Name = "_txtPart1";
      this._txtPart1.Size = new Size(41, 20);
      this._txtPart1.TabIndex = 0;
      this._txtPart1.KeyDown += new KeyEventHandler(this._txtPart_KeyDown);
      this._txtPart1.KeyPress += new KeyPressEventHandler(this._txtPart_KeyPress);

      // 
      // _txtPart2
      // 
      this._txtPart2.Location = new Point(47, 0);
      this._txtPart2.MaxLength = 3;
      this._txtPart2.Name = "_txtPart2";
      this._txtPart2.Size = new Size(41, 20);
      this._txtPart2.TabIndex = 1;
      this._txtPart2.KeyDown += new KeyEventHandler(this._txtPart_KeyDown);
      this._txtPart2.KeyPress += new KeyPressEventHandler(this._txtPart_KeyPress);

      // 
      // _txtPart3
      // 
      this._txtPart3.Location = new Point(94, 0);
      this._txtPart3.MaxLength = 3;
      this._txtPart3.Name = "_txtPart3";
      this._txtPart3.Size = new Size(41, 20);
      this._txtPart3.TabIndex = 2;
      this._txtPart3.KeyDown += new KeyEventHandler(this._txtPart_KeyDown);
      this._txtPart3.KeyPress += new KeyPressEventHandler(this._txtPart_KeyPress);

      // 
      // _txtPart4
      // 
      this._txtPart4.Location = new Point(141, 0);
      this._txtPart4.MaxLength = 3;
      this._txtPart4.Name = "_txtPart4";
      this._txtPart4.Size = new Size(41, 20);
      this._txtPart4.TabIndex = 3;
      this._txtPart4.KeyDown += new KeyEventHandler(this._txtPart_KeyDown);
      this._txtPart4.KeyPress += new KeyPressEventHandler(this._txtPart_KeyPress);

      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._txtPart4);
      this.Controls.Add(this._txtPart3);
      this.Controls.Add(this._txtPart2);
      this.Controls.Add(this._txtPart1);
      this.MinimumSize = new Size(182, 20);
      this.Name = "IPAddressCtrl";
      this.Size = new Size(182, 20);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
    #endregion
  }
}
