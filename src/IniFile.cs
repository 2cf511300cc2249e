/*
 * Reads and writes INI settings through the Windows profile API, with the file location fixed once
 * in the constructor. The constructor uses the current product environment's
 * Preferences\CP3D_SECTION.ini, or a registry-derived path if that lookup throws. If the chosen
 * file does not exist, it falls back to the executing assembly's path with an .ini extension. The
 * indexer and GetValue then read or write section/key pairs in that file.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Alfatech.Common;
using Microsoft.Win32;

public class IniFile
{
    [DllImport("kernel32.dll")]
    private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedstring, int nSize, string lpFileName);

    [DllImport("kernel32.dll")]
    private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpstring, string lpFileName);


    private string filePath;
    private string getFileName()
    {
        string str = "";
        try
        {
            str = Product.getCurProd().getLastEnv().EnvLocation.Directory;
        }
        catch
        {
            str = "";
        }
        // An empty directory stays empty, so the constructor's existence check fails and it
        // switches to the assembly-based path.
        if (!string.IsNullOrEmpty(str))
        {
            str = Path.Combine(str, "Preferences", "CP3D_SECTION.ini");
        }
        return str;
    }
    private string getFileName2()
    {
        string str = "";
        using (RegistryKey curRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Alfatech\\ACAD-DENKI"))
        {
            str = curRegKey.GetValue("DataLocation") as string;
        }
        using (RegistryKey userRegKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
        {
            using (RegistryKey userRegKey2 = userRegKey.OpenSubKey("Software\\Alfatech\\ACAD-DENKI"))
            {
                // CurEnv comes from the 64-bit view of the current user hive and is appended to
                // the machine-wide DataLocation.
                string str2 = userRegKey2.GetValue("CurEnv") as string;
                str = Path.Combine(str, str2);
            }
        }
        if (!string.IsNullOrEmpty(str))
        {
            str = Path.Combine(str, "Preferences", "CP3D_SECTION.ini");
        }
        return str;
    }

    public IniFile()
    {
        try
        {
            this.filePath = this.getFileName();
        }
        catch
        {
            this.filePath = this.getFileName2();
        }
        // This also covers an empty path, since File.Exists returns false for it.
        if (!File.Exists(this.filePath))
        {
            this.filePath = Assembly.GetExecutingAssembly().Location;
            this.filePath = Path.ChangeExtension(this.filePath, "ini");
        }
    }

    public string this[string section, string key]
    {
        get
        {
            // The buffer holds 256 characters, and the API truncates longer values to fit.
            StringBuilder lpReturnedstring = new StringBuilder(0x100);
            // A missing section or key reads back as an empty string.
            GetPrivateProfileString(section, key, string.Empty, lpReturnedstring, lpReturnedstring.Capacity, this.filePath);
            return lpReturnedstring.ToString();
        }
        set
        {
            WritePrivateProfileString(section, key, value, this.filePath);
        }
    }

    public string GetValue(string section, string key, string defaultvalue)
    {
        StringBuilder lpReturnedstring = new StringBuilder(0x100);
        // The caller's default is returned when the key is absent.
        GetPrivateProfileString(section, key, defaultvalue, lpReturnedstring, lpReturnedstring.Capacity, this.filePath);
        return lpReturnedstring.ToString();
    }
}
