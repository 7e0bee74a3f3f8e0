// Stand-in for the ADSI name translator (IADsNameTranslate / NameTranslate of activeds.dll). This machine has no Active
// Directory: the translator keeps the name it is given, and asking for it in another form fails as ADSI does when the
// directory does not know the name.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.COM.ActiveDS
{
	public interface NameTranslate
	{
		void Init(int lnSetType, string bstrADsPath);
		void Set(int lnSetType, string bstrADsPath);
		string Get(int lnFormatType);
	}

	public class NameTranslateClass : NameTranslate
	{
		private const int E_ADS_NAME_NOT_FOUND = unchecked((int)0x80072116);
		private string _name;

		public void Init(int lnSetType, string bstrADsPath)
		{
			_name = null;
		}

		public void Set(int lnSetType, string bstrADsPath)
		{
			_name = bstrADsPath;
		}

		public string Get(int lnFormatType)
		{
			throw new COMException("No directory on this machine knows the name '" + _name + "'.", E_ADS_NAME_NOT_FOUND);
		}
	}
}
