using System;
using Microsoft.Win32;

namespace DorraVex.Utils
{
    /// <summary>
    /// Prüft, ob Microsoft Excel bzw. Word in der Version 2007 (12.0) oder neuer installiert ist.
    /// </summary>
    public static class MSOfficeHelper
    {
        public static bool checkExcel()
        {
            return checkOfficeApplication("Excel.Application");
        }

        public static bool checkWord()
        {
            return checkOfficeApplication("Word.Application");
        }

        /// <summary>
        /// The registered ProgID names its current version, e.g. "Excel.Application.16" under
        /// HKCR\Excel.Application\CurVer. Office 2007 is version 12.
        /// </summary>
        private static bool checkOfficeApplication(string progId)
        {
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId + "\\CurVer"))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    string curVer = key.GetValue(null) as string;
                    if (curVer == null || !curVer.StartsWith(progId + "."))
                    {
                        return false;
                    }
                    int version;
                    return int.TryParse(curVer.Substring(progId.Length + 1), out version) && version >= 12;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
