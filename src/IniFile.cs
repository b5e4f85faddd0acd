using System;
using System.IO;

namespace XML_Import
{
    /// <summary>
    /// Liest Werte aus einer INI-Datei
    /// </summary>
    public static class IniFile
    {
        // --- Dateiname der INI-Datei
        public static string Filename = "";

        // --- Wert lesen
        public static string IniReadValue(string Section, string Key)
        {
            string Result = "";
            string AktSection = "";

            // A missing file, section or key gives an empty string.
            if (!File.Exists(Filename))
            {
                return Result;
            }

            foreach (string Zeile in File.ReadAllLines(Filename))
            {
                string Line = Zeile.Trim();
                int Pos = Line.IndexOf("=");

                if (Line.StartsWith("[") && Line.EndsWith("]"))
                {
                    AktSection = Line.Substring(1, Line.Length - 2).Trim();
                }
                else if (Pos > 0 && String.Equals(AktSection, Section, StringComparison.OrdinalIgnoreCase))
                {
                    // Section and key names are compared without regard to case, as in Windows.
                    if (String.Equals(Line.Substring(0, Pos).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        Result = Line.Substring(Pos + 1).Trim();
                        break;
                    }
                }
            }

            return Result;
        }
    }
}
