/*
 * Holds a license key and passes it to __Global.SetLicenseKey, taking it directly, from a file's
 * contents or from a registry key's default value. The LicenseKey, LicenseKeyFile and RegistryKey
 * setters all end in SetLicenseKey, which stores every new value but forwards only non-empty ones
 * that differ from the stored key.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using SBUtils;

namespace SBLicenseManager
{

	/// <summary>
	/// The SBLicenseManager component is used to set the product license key.
	/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]	[ToolboxItem(true)]
	public class TElSBLicenseManager : TSBControlBase
	{
	  private string FLicenseKey = ""; 
	  private string FLicenseKeyFile = ""; 
	  private RegistryKey FRegistryKey = null; 
	  private void SetLicenseKey(string Value)
	  {
		if (__Global.CompareStr(Value, FLicenseKey) != 0)
		{
		  // Clearing the key with null or empty text only updates FLicenseKey; no call reaches
		  // __Global.
		  if ((Value != null) && (Value.Length > 0))
		  {
			__Global.SetLicenseKey(Value);
		  }
		  FLicenseKey = Value; 
		}
	  }

	  private void SetLicenseKeyFile(string Value)
	  {
		FileStream File; 
		byte[] Buffer = null;
		if (__Global.CompareStr(Value, FLicenseKeyFile) != 0)
		{
		  if ((Value != null) && (Value.Length > 0))
		  {
			// Buffer is sized from File.Length and its bytes become the key through StringOfBytes;
			// the stream is closed in finally even if reading throws.
			File = new FileStream(Value, FileMode.Open, FileAccess.Read); 
			try
			{
			  __Global.SetLength(ref Buffer, (int)File.Length);
			  File.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
			}
			finally
			{
			  File.Close();
			}
			SetLicenseKey(__Global.StringOfBytes(Buffer));
		  }
		  // Reached only after the key was applied, so an exception from opening or reading the
		  // file leaves FLicenseKeyFile unchanged.
		  FLicenseKeyFile = Value; 
		}
	  }

	  private void SetRegistryKey(RegistryKey Value)
	  {
		if(Value != FRegistryKey)
		{
		  int TempResult = 0; 
		  string LicenseKeyVal; 
		  bool Done = false; 
		  // GetValue("") reads the registry key's default value, which becomes the license key.
		  LicenseKeyVal = Value.GetValue("").ToString();			  
		  SetLicenseKey(LicenseKeyVal);
		  Done = true; 
		  if (Done)
		  {
			FRegistryKey = Value;
		  }
		  else
		  {
			throw new ESecureBlackboxError("Failed to read license key"); 
		  }
		}
	  }

	  public TElSBLicenseManager() : base()
	  {
		}

	  public Microsoft.Win32.RegistryKey RegistryKey
	  {
		get  {return FRegistryKey;}          
		set { SetRegistryKey(value);}
	  }

		/// <summary>
		/// Specifies the license key.
		/// </summary>
	  public  string LicenseKey
	  {
		get  {return FLicenseKey;}          
		set { SetLicenseKey(value);}
	  }

		/// <summary>
		/// Specifies the license key file.
		/// </summary>
		/// <remarks>
		/// This property can be used to dynamically specify the license key file.
		/// </remarks>
	  public  string LicenseKeyFile
	  {
		get  {return FLicenseKeyFile;}          
		set { SetLicenseKeyFile(value);}
	  }

	}
}
