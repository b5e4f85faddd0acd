/*
 * Implements the database base class for an Access file through OLE DB with the Jet 4.0 provider.
 * The file path is set with SetConfig("Datenbank"), and Init must then build the connection
 * string, because the constructor does not. Connect and Disconnect share one OleDbConnection and a
 * reference count. Nested calls from GetRecordset and Execute therefore reuse an open connection,
 * and only the outermost Disconnect closes it. Query and command failures are passed to WriteError
 * and reported as null or false rather than thrown.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;

using static XML_Import.Allgemein;

namespace XML_Import
{
    /// <summary>
    /// Für Datenbankzugriffe auf Access
    /// </summary>
    public class clsData_Access : clsData
    {
        /// <summary>
        /// Shared connection, open only while ConnectionCount is above zero.
        /// </summary>
        private OleDbConnection Cnx;


        // --- Properties
        private string MyDatenbank { get; set; }

        public clsData_Access() : base()
        {
            DatenbankTyp = Datenbanktypen.Access;

        }

        public override bool Init()
        {
            BuildConnectString();
            return true;
        }

        /// <summary>
        /// Unknown parameter names are ignored; a changed path takes effect only after Init
        /// rebuilds ConnectString.
        /// </summary>
        public override void SetConfig(string ParamName, string ParamValue)
        {
            switch (ParamName)
            {
                case "Datenbank":
                    {
                        MyDatenbank = ParamValue;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }

        }
        /// <summary>
        /// Unknown parameter names return an empty string.
        /// </summary>
        public override string GetConfig(string ParamName)
        {
            string value = "";
            switch (ParamName)
            {
                case "Datenbank":
                    {
                        value = MyDatenbank;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }

            return value;
        }

        public override bool Connect()
        {
            bool Return = false;

            if (ConnectString != "")
            {
                // The first caller opens the connection and later callers only raise the count, so
                // two nested Connect calls leave the count at 2 with one open connection. A failed
                // open returns false and leaves the count at 0.
                if (ConnectionCount == 0)
                {
                    try
                    {
                        Cnx = new OleDbConnection(ConnectString);
                        Cnx.Open();

                        ConnectionCount = 1;
                        Return = true;
                    }
                    catch (Exception)
                    {
                        Return = false;
                    }
                }
                else
                {
                    ConnectionCount++;
                    Return = true;
                }
            }

            return Return;
        }

        public override bool Disconnect()
        {
            // ------------------------- Vars
            bool Return = false;


            if (ConnectString != "")
            {
                // Only the Disconnect that matches the outermost Connect closes and drops the
                // connection; every earlier one just lowers the count.
                if (ConnectionCount == 1)
                {
                    Cnx.Close();
                    Cnx = null;

                    ConnectionCount = 0;
                    Return = true;
                }
                else
                {
                    ConnectionCount--;
                    Return = true;
                }
            }

            return Return;
        }

        public void BuildConnectString()
        {
            ConnectString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + MyDatenbank;
        }

        public override DataTable GetRecordset(string SQLString)
        {
            DataTable Return = null;

            try
            {
                // The Connect and Disconnect pair around the command keeps the connection open if
                // an outer caller already holds it.
                if (Connect() == true)
                {
                    using (OleDbCommand Command = new OleDbCommand(SQLString, Cnx))
                    {
                        OleDbDataReader Reader = Command.ExecuteReader();

                        Return = new DataTable();
                        // Load reads the whole result set into memory before the connection may be
                        // closed.
                        Return.Load(Reader);
                    }

                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                // An exception after a successful Connect still releases its count here, and the
                // method then returns null.
                WriteError(ex);
                Disconnect();
            }

            return Return;
        }
        public override bool Execute(string SQLString, params object[] Werte)
        {
            bool Return = false;
            try
            {
                if (Connect() == true)
                {
                    // OLE DB binds parameters by position rather than by name, so the SQL text
                    // needs ? placeholders in the same order as Werte.
                    using (OleDbCommand Command = new OleDbCommand(SQLString, Cnx))
                    {
                        // The values go in order as @p0, @p1, ...; null is sent as DBNull.
                        for (int i = 0; i < Werte.Length; i++)
                        {
                            Command.Parameters.AddWithValue("@p" + i, Werte[i] ?? DBNull.Value);
                        }
                        Command.ExecuteNonQuery();
                        Return = true;
                    }

                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                WriteError(ex);
                Disconnect();
            }

            return Return;
        }

        // --- Field --> String f. Sql
        public override string GetSqlDatum(DateTime pDatum)
        {
            // In the format string the dots are literal characters and are swapped for slashes.
            // This gives Jet's #year/month/day# literal regardless of the culture's date
            // separator.
            return "#" + pDatum.ToString("yyyy.MM.dd").Replace('.', '/') + "#";
        }
        public override string GetSqlDatumZeit(DateTime pDatum)
        {
            return "#" + pDatum.ToString("yyyy.MM.dd HH:mm:ss").Replace('.', '/') + "#";
        }
        public override string GetSqlZeit(DateTime pDatum)
        {
            return "#" + pDatum.ToString("HH:mm:ss") + "#";
        }

        public override bool DeleteDataRows(string TableName, string WhereStr)
        {
            try
            {
                // WhereStr follows the table name directly, so "Orders" with " where Id=5" gives
                // "delete * from Orders where Id=5".
                return Execute("delete * from " + TableName + WhereStr);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
            return false;
        }
    }
}
