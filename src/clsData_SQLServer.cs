/*
 * Implements the database base class for SQL Server through SqlClient. Server, database, login
 * type and credentials are stored through SetConfig, and BuildConnectString turns them into
 * ConnectString. The constructor runs BuildConnectString once with unset values, so Init must be
 * called after configuring. Connect and Disconnect keep one SqlConnection open across nested calls
 * with a reference count. GetRecordset and Execute wrap each statement in such a pair, pass
 * failures to WriteError and return null or false.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using static XML_Import.Allgemein;

namespace XML_Import
{
    /// <summary>
    /// Für Datenbankzugriffe auf SQL Server
    /// </summary>
    public class clsData_SQLServer : clsData
    {
        /// <summary>
        /// Shared connection, open only while ConnectionCount is above zero.
        /// </summary>
        private SqlConnection Cnx;

        // --- Properties
        private string MySQLServer { get; set; }
        private string MyDatenbank { get; set; }
        private int MyLoginType { get; set; }
        private string MyUsername { get; set; }
        private string MyPassword { get; set; }

        public clsData_SQLServer() : base()
        {
            DatenbankTyp = Datenbanktypen.SQLServer;

            // This build uses unset fields, so the string names no server or database until
            // SetConfig and Init have run.
            BuildConnectString();
        }

        public override bool Init()
        {
            BuildConnectString();
            return true;
        }


        public void BuildConnectString()
        {
            // Login type 0 selects Windows integrated security; any other value puts Username and
            // Password into the connection string.
            if (MyLoginType == 0)
            {
                ConnectString = "Data Source=" + MySQLServer + ";Initial Catalog=" + MyDatenbank + ";" + "Integrated Security=SSPI;";
            }
            else
            {
                ConnectString = "Data Source=" + MySQLServer + ";Initial Catalog=" + MyDatenbank + ";" + "User Id=" + MyUsername + ";Password=" + MyPassword + ";";
            }
        }

        public override void SetConfig(string ParamName, string ParamValue)
        {
            switch (ParamName)
            {
                case "SQLServer":
                    {
                        MySQLServer = ParamValue;
                        break;
                    }
                case "Datenbank":
                    {
                        MyDatenbank = ParamValue;
                        break;
                    }
                case "LoginType":
                    {
                        // Text that is not an integer leaves the previous login type unchanged, so
                        // "x" keeps 0 while "1" switches to a SQL login.
                        int wert = 0;
                        if (int.TryParse(ParamValue, out wert))
                        {
                            MyLoginType = wert;
                        }
                        break;
                    }
                case "Username":
                    {
                        MyUsername = ParamValue;
                        break;
                    }
                case "Password":
                    {
                        MyPassword = ParamValue;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }

        }

        public override string GetConfig(string ParamName)
        {
            string value = "";
            switch (ParamName)
            {
                case "SQLServer":
                    {
                        value = MySQLServer;
                        break;
                    }
                case "Datenbank":
                    {
                        value = MyDatenbank;
                        break;
                    }
                case "LoginType":
                    {
                        // The login type is returned as decimal text, so it round-trips through
                        // SetConfig.
                        value = MyLoginType.ToString();
                        break;
                    }
                case "Username":
                    {
                        value = MyUsername;
                        break;
                    }
                case "Password":
                    {
                        value = MyPassword;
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
                // The first caller opens the connection and later callers only increment the
                // count. A failed open returns false and keeps the count at 0.
                if (ConnectionCount == 0)
                {
                    try
                    {
                        Cnx = new SqlConnection(ConnectString);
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
                // The Disconnect that matches the outermost Connect closes and releases the
                // connection; inner ones only decrement.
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

        public override DataTable GetRecordset(string SQLString)
        {
            DataTable Return = null;

            try
            {
                // Pairing Connect with Disconnect lets an enclosing caller keep the connection
                // open across several queries.
                if (Connect() == true)
                {
                    using (SqlCommand Command = new SqlCommand(SQLString, Cnx))
                    {
                        SqlDataReader Reader = Command.ExecuteReader();

                        Return = new DataTable();
                        // The whole result is loaded into memory before Disconnect may close the
                        // connection.
                        Return.Load(Reader);
                    }

                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                // An exception after a successful Connect still releases its count here, and null
                // is returned.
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
                    // SqlClient matches parameters by name, so the SQL text refers to the values
                    // as @p0, @p1 and so on.
                    using (SqlCommand Command = new SqlCommand(SQLString, Cnx))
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
            // The dots in the format are literal and become slashes, giving a quoted
            // day/month/year string for the server to convert.
            return "'" + pDatum.ToString("dd.MM.yyyy").Replace('.', '/') + "'";
        }
        public override string GetSqlDatumZeit(DateTime pDatum)
        {
            return "'" + pDatum.ToString("dd.MM.yyyy HH:mm:ss").Replace('.', '/') + "'";
        }
        public override string GetSqlZeit(DateTime pDatum)
        {
            // Only the time of day is kept, as a quoted HH:mm:ss string.
            return "'" + pDatum.ToString("HH:mm:ss") + "'";
        }

        public override bool DeleteDataRows(string TableName, string WhereStr)
        {
            try
            {
                // T-SQL allows delete without from, so this gives for example "delete Orders where
                // Id=5"; an empty WhereStr removes every row.
                return Execute("delete " + TableName + WhereStr);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
            return false;
        }

    }
}
