/*
 * Holds the program's shared state and helpers: Main reads settings.ini from the startup folder,
 * picks an Access or SQL Server clsData backend, checks that it can connect, requires an import
 * XML path and then shows frmMain modally. The static fields it fills (Data, AppFolder, XMLFile,
 * Lizenz) are read by the string, date and number extension methods, so Main must run before any
 * ToDB* call that goes through Data. Also included are VB-style string helpers (Mid, Left, Right,
 * Asc), a license-file reader with a character-decoding routine, and an append-only error log.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Text;


namespace XML_Import
{
    public static class Allgemein
    {
        // --- Datenbanktypen
        public enum Datenbanktypen
        {
            Access,
            SQLServer
        }

        /// <summary>
        /// Backend chosen in Main; the date-formatting extension methods call its GetSql* methods.
        /// </summary>
        public static clsData Data;
        public static string DatenbankArt = "";
        /// <summary>
        /// Always ends with a backslash, so file names can be appended directly.
        /// </summary>
        public static string AppFolder;
        public static string Lizenz = "";
        public static string XMLFile = "";
        public static frmMain MainForm;
        public static Random Rnd;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            AppFolder = System.Windows.Forms.Application.StartupPath;
            // Ensures a trailing separator so "settings.ini" and "*.WPL" lookups build valid
            // paths.
            if (AppFolder.Right(1) != "\\")
            {
                AppFolder += "\\";
            }

            IniFile.Filename = AppFolder + "settings.ini";

            DatenbankArt = IniFile.IniReadValue("Allgemein", "DatenbankArt");
            // A missing key defaults to Access; any value other than "Access" selects SQL Server.
            if (DatenbankArt == "")
            {
                DatenbankArt = "Access";
            }

            ReadRegFile();

            if (DatenbankArt == "Access")
            {
                String Dateiname = IniFile.IniReadValue("Allgemein", "DBQ");

                Data = new clsData_Access();
                Data.SetConfig("Datenbank", Dateiname);
                Data.Init();
            }
            else
            {
                Data = new clsData_SQLServer();
                Data.SetConfig("SQLServer", IniFile.IniReadValue("Allgemein", "SQLServer"));
                Data.SetConfig("Datenbank", IniFile.IniReadValue("Allgemein", "Datenbank"));
                Data.SetConfig("LoginType", IniFile.IniReadValue("Allgemein", "LoginType"));
                Data.SetConfig("Username", IniFile.IniReadValue("Allgemein", "Username"));
                Data.SetConfig("Password", IniFile.IniReadValue("Allgemein", "Password"));
                Data.Init();
            }

            // Connects once only to prove the settings work, then disconnects at once.
            if (Data.Connect() == false)
            {
                Allgemein.WriteError("Es konnte keine Verbindung zur Datenbank hergestellt werden.");
                Application.Exit();

                return;
            }

            Data.Disconnect();

            XMLFile = IniFile.IniReadValue("Allgemein", "ImportXML");

            // Without an ImportXML entry the program returns before any form is shown.
            if (XMLFile == "")
            {
                Allgemein.WriteError("Die einzulesende XML-Datei konnte nicht ermittelt werden.");
                Application.Exit();

                return;
            }

            MainForm = new frmMain();
            // Modal, so Main returns only once the form closes.
            MainForm.ShowDialog();
        }

        public static Boolean ReadRegFile()
        {
            Boolean Result = false;
            DirectoryInfo d = new DirectoryInfo(AppFolder);
            FileInfo[] Files = d.GetFiles("*.WPL");
            // Only the first *.WPL file found is read, because of the break below.
            foreach (FileInfo file in Files)
            {
                // Öffnen der Datei
                StreamReader sr = new StreamReader(file.FullName, Encoding.Default);

                // Einlesen der Datei
                String Line = sr.ReadToEnd();
                sr.Close();

                // Schlüssel lesen
                Lizenz = Encrypt(Line, "YOUR_LICENSE_KEY");
                break;
            }

            return Result;
        }

        public static string Encrypt(String pText, String pKey)
        {
            String Result = "";
            string Text = pText;
            Initialize(Text);
            Text = Base64Decode(Text);
            Text = DoCd(Text);
            Text = CryptMitXOR(Text);

            return Result;
        }

        public static void Initialize(string Text)
        {
        }

        public static string CryptMitXOR(string Text)
        {
            string Result = "";

            return Result;
        }

        public static string DoCd(string Text)
        {
            string Result = "";
            int A = 0;
            int B = 0;
            int C = 0;
            int D = 0;
            int I = 0;
            int L = 0;
            int I1 = 0;
            int I2 = 0;

            D = Text.Length;


            // Output length: every fourth input character only carries spare bits, e.g. D = 9
            // gives L = 8 - 2 = 6.
            L = D - 1 - ((D - 1) >> 2);


            String Add = "";

            for (int I5 = 1; I5 <= L; I5++)
            {
                Add += " ";
            }
            // Each group of four input characters yields three output characters: the first three
            // give the low six bits (after subtracting 59) and the fourth gives two high bits for
            // each. For example, I = 1..3 read positions 1..3 and take bits from position 4; then
            // I1 skips to 5 and I2 moves to 8.
            for (I = 1; I <= L; )
            {
                I1 = I1 + 1;
                A = Allgemein.Asc(Text.Mid(I1, 1)[0]) - 59;

                switch (I % 3)
                {
                    case 1:
                        I2 = I2 + 4;
                        // Clamp for a short last group, e.g. D = 10 makes I2 = 12, so it reads
                        // position 10 instead.
                        if (I2 > D)
                        {
                            I2 = D;

                        }
                        C = Allgemein.Asc(Text.Mid(I2, 1)[0]) - 59;
                        B = ((C >> 4) & 3) * 64;
                        break;
                    case 2:
                        B = ((C >> 2) & 3) * 64;
                        break;
                    case 0:
                        B = (C & 3) * 64;
                        I1 = I1 + 1;
                        break;
                }
                // Replaces the single character at 1-based position I; at I = L, Mid(1 + I) yields
                // an empty string.
                Add = Add.Left(I - 1) + (char)(A | B) + Add.Mid(1 + I);
                I = I + 1;
            }

            Result = Add;

            return Result;
        }

        public static Boolean IsDate(this String str)
        {
            DateTime Test;

            return DateTime.TryParse(str, out Test);
        }

        public static Boolean IsTime(this String str)
        {
            Boolean Result = false;

            // Requires a colon after the first character, so ":30" is rejected.
            if (str.IndexOf(":") > 0)
            {
                var Time = str.Split(':');
                // Accepts "H:M" or "H:M:S" with hours 0-23 and minutes and seconds 0-59, e.g.
                // "8:30" passes, "24:00" fails.
                if (Time.Length == 2 || Time.Length == 3)
                {
                    if (Time[0].IsNumeric() && Time[1].IsNumeric() &&
                        Time[0].ToInt() >= 0 && Time[0].ToInt() <= 23 &&
                        Time[1].ToInt() >= 0 && Time[1].ToInt() <= 59)
                    {
                        if (Time.Length == 3)
                        {
                            if (Time[2].IsNumeric() && Time[2].ToInt() >= 0 && Time[2].ToInt() <= 59)
                            {
                                Result = true;
                            }
                        }
                        else
                        {
                            Result = true;
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Falls back to the current time when parsing fails, so callers can't tell bad input from
        /// "now".
        /// </summary>
        public static DateTime ToDate(this String str)
        {
            DateTime Result;

            if (DateTime.TryParse(str, out Result))
            {
                return Result;
            }
            else
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Returns the SQL literal null for text that isn't a date.
        /// </summary>
        public static String ToDBDate(this String str)
        {
            if (str.IsDate())
            {
                return Allgemein.Data.GetSqlDatum(str.ToDate());
            }
            else
            {
                return "null";
            }
        }

        public static Boolean IsNumeric(this String str)
        {
            double Test;

            return double.TryParse(str, out Test);
        }

        public static Int32 ToInt(this String str)
        {
            Int32 Result;

            if (Int32.TryParse(str, out Result))
            {
                return Result;
            }
            else
            {
                return 0;
            }
        }

        public static double ToDouble(this String str)
        {
            double Result;

            if (double.TryParse(str, out Result))
            {
                return Result;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Trims the text, truncates it to MaxLength, then doubles quotes; the quoted result can
        /// therefore exceed MaxLength. For example, "O'Neil " becomes 'O''Neil'. Blank text gives
        /// null.
        /// </summary>
        public static String ToDB(this String str, Int32 MaxLength = 0)
        {
            String Result = "";

            if (str.Trim() != "")
            {
                if (MaxLength > 0)
                {
                    Result = "'" + str.Trim().Left(MaxLength).Replace("'", "''") + "'";
                }
                else
                {
                    Result = "'" + str.Trim().Replace("'", "''") + "'";
                }
            }
            else
            {
                Result = "null";
            }

            return Result;
        }

        public static String ToDB(this DateTime Value)
        {
            return Allgemein.Data.GetSqlDatum(Value);
        }

        public static String ToDB(this double Value)
        {
            // Rounds to two decimals and forces a dot separator, e.g. 3.456 in a comma culture
            // gives "3,46" and then "3.46".
            return Value.ToString("#0.00").Replace(",", ".");
        }

        public static String ToDBDateTime(this DateTime Value)
        {
            return Allgemein.Data.GetSqlDatumZeit(Value);
        }

        public static String ToDBTime(this DateTime Value)
        {
            return Allgemein.Data.GetSqlZeit(Value);
        }

        /// <summary>
        /// Start is 1-based; Length 0 returns the rest of the string, so an empty substring can't
        /// be requested.
        /// </summary>
        public static String Mid(this string str, int Start, int Length = 0)
        {
            if (Length == 0)
            {
                return str.Substring(Start - 1);
            }
            else
            {
                return str.Substring(Start - 1, Length);
            }
        }

        /// <summary>
        /// Returns the whole string when it is shorter than length instead of throwing.
        /// </summary>
        public static String Left(this string str, int length)
        {
            if (str.Length >= length)
            {
                return str.Substring(0, length);
            }
            else
            {
                return str;
            }
        }

        public static String Right(this string str, int length)
        {
            if (str.Length >= length)
            {
                return str.Substring(str.Length - length);
            }
            else
            {
                return str;
            }
        }

        public static void AutoSizeColumns(this ListView value)
        {
            for (Int32 i = 0; i <= value.Columns.Count - 1; ++i)
            {
                // WinForms treats a width of -2 as autosize to fit the column header.
                value.Columns[i].Width = -2;
            }
        }

        public static void WriteError(Exception Ex)
        {
            // The relative path resolves against the current working directory, not AppFolder;
            // each entry is appended after a timestamp line.
            StreamWriter Log = new StreamWriter("Errorlog.txt", true);
            Log.WriteLine(String.Format("### {0} ###", DateTime.Now.ToString()));
            Log.WriteLine(String.Format("Fehler: {0}", Ex.ToString()));
            Log.Close();
        }

        public static void WriteError(String Meldung)
        {
            StreamWriter Log = new StreamWriter("Errorlog.txt", true);
            Log.WriteLine(String.Format("### {0} ###", DateTime.Now.ToString()));
            Log.WriteLine(String.Format("Fehler: {0}", Meldung));
            Log.Close();
        }

        public static string Base64Encode(string str)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(str));
        }

        public static string Base64Decode(string str)
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }

        /// <summary>
        /// Returns the Latin-1 byte of the character, the counterpart of Chr.
        /// </summary>
        public static byte Asc(char src)
        {
            return Encoding.GetEncoding("iso-8859-1").GetBytes(src + "")[0];
        }

        public static char Chr(byte src)
        {
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            return latin1.GetChars(new byte[] { src })[0];
        }

    }
}
