/*
 * Fills a drop-down-list combo box with one entry per logical drive, showing the shell's display
 * name and small icon. Icons are cached by the shell's icon index, so drives sharing an icon reuse
 * one image-list entry.
 */
using System;
using System.Drawing.Drawing2D;

namespace PellaLor.Enterprise.Windows.Controls
{
	using System.Collections.Specialized;
	using System.Drawing;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	using PellaLor.Enterprise.Windows.Win32;

	/// <summary>
	/// Combo box listing the logical drives with their icons.
	/// </summary>
	public class DriveComboBox : ImageCombo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DriveComboBox"/> class.
		/// </summary>
		public DriveComboBox()
		{
			this.ImageList.ColorDepth = ColorDepth.Depth32Bit;
			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.DropDownStyle = ComboBoxStyle.DropDownList;

			ShellAPI.SHFILEINFO shFileInfo = new ShellAPI.SHFILEINFO();
			ShellAPI.SHGFI flags = ShellAPI.SHGFI.SHGFI_ICON
				| ShellAPI.SHGFI.SHGFI_DISPLAYNAME
				| ShellAPI.SHGFI.SHGFI_SYSICONINDEX
				| ShellAPI.SHGFI.SHGFI_SMALLICON;

			ListDictionary iconHash = new ListDictionary();

			foreach (string drive in Directory.GetLogicalDrives())
			{
				// A zero return means the shell gave no info, and the drive is then left out.
				IntPtr hSuccess = ShellAPI.SHGetFileInfo(drive, 
					128u, 
					ref shFileInfo, 
					(uint)Marshal.SizeOf(typeof(ShellAPI.SHFILEINFO)),
					flags); 

				if (!hSuccess.Equals(IntPtr.Zero))
				{
					int iconIdx = 0;

					if (!iconHash.Contains(shFileInfo.iIcon))
					{
						// The icon is cloned before its handle is destroyed, so the image list
						// keeps its own copy.
						this.ImageList.Images.Add((Icon)Icon.FromHandle(shFileInfo.hIcon).Clone());
						User32API.DestroyIcon(shFileInfo.hIcon);
						// The first distinct icon maps to 0, the second to 1, and so on.
						iconHash.Add(shFileInfo.iIcon, iconHash.Count);
						iconIdx = iconHash.Count-1;
					}
					else
					{
						iconIdx = Convert.ToInt32(iconHash[shFileInfo.iIcon]);
					}

					ImageComboItem item = new ImageComboItem(shFileInfo.szDisplayName, iconIdx, false);
					item.ItemValue = drive;
					this.Items.Add(item);
				}
			}

			if (this.Items.Count > 0)
			{
				// Selects the first drive only when at least one was added.
				this.SelectedIndex = 0;
			}
		}
	}
}
