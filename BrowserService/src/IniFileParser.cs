/*
 * Reads and writes keys in an INI file at Path through the Win32 private-profile functions; a null
 * section, key or value is passed straight to those functions.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace BrowserService
{
	internal class IniFileParser {


	    [DllImport("kernel32", SetLastError = true)]
		static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

	    [DllImport("kernel32", SetLastError = true)]
        static extern int GetPrivateProfileString(string section, string key, string Default, StringBuilder retVal, int size, string filePath);

		public string Path { get; private set; }

		public IniFileParser(string iniPath) 
        {
			Path = iniPath;
		}

		public string Read(string key, string section = null)
		{
		    StringBuilder retVal = new StringBuilder(255);

		    // A missing key yields the empty default, and values longer than the 255-character
		    // buffer come back truncated.
		    GetPrivateProfileString(section, key, string.Empty, retVal, 255, Path);
		    return retVal.ToString();
		}

		public void Write(string key, string value, string section = null) 
        {
			WritePrivateProfileString(section, key, value, Path);
		}

		public void DeleteKey(string key, string section = null) 
        {
			// Passing a null value to WritePrivateProfileString removes the key.
			Write(key, null, section);
		}

		public void DeleteSection(string section = null) 
        {
			// A null key removes the whole section.
			Write(null, null, section);
		}

		public bool KeyExists(string key, string section = null)
		{
		    // A key that is present but has an empty value reports false here.
		    return Read(key, section).Length > 0;
		}
	}
}
