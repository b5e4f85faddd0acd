/*
 * Defines the shared base for the database back ends. Subclasses supply configuration, connection
 * handling and SQL execution. This class adds readers for DataTable fields that tolerate DBNull, a
 * builder for SQL string literals, and a small cache over the LastUpdates table. SetLastUpdate and
 * GetLastUpdate share that cached table and its load time to record and read a timestamp for each
 * table.
 */
using System;
using System.Data;
using System.Linq;

using static XML_Import.Allgemein;

namespace XML_Import
{
    /// <summary>
    /// Basis Klasse f. Datenbankzugriffe
    /// </summary>
    public abstract class clsData
    {
        // --- Datenbanktyp
        public Datenbanktypen DatenbankTyp;

        /// <summary>
        /// Connectionstring
        /// </summary>
        public string ConnectString { get; set; }

        /// <summary>
        /// ConnectionCounter
        /// </summary>
        public virtual int ConnectionCount { get; set; }
        
        // --- Init
        public abstract bool Init();

        // --- Config
        public abstract void SetConfig(string ParamName, string ParamValue);
        public abstract string GetConfig(string ParamName);

        // --- Connection
        public abstract bool Connect();
        public abstract bool Disconnect();

        // --- Recordset
        public abstract DataTable GetRecordset(string SQLString);
        /// <summary>
        /// The subclasses bind any extra values as command parameters; the result is false when the
        /// statement fails.
        /// </summary>
        public abstract bool Execute(string SQLString, params object[] Werte);
        /// <summary>
        /// WhereStr is appended directly after the table name, so it must carry its own leading
        /// space and keyword; an empty string targets every row.
        /// </summary>
        public abstract bool DeleteDataRows(string TableName, string WhereStr);

        // --- Datatable --> Feld
        public string GetStringValue(object Field)
        {
            string wert = "";
            if (!(Field is DBNull))
            {
                wert = Field.ToString();
            }
            return wert;
        }
        public int GetIntValue(object Field)
        {
            int wert = 0;
            if (!(Field is DBNull))
            {
                // This is an unboxing cast, so Field must hold an int; a long, short or decimal
                // value throws InvalidCastException.
                wert = (int)Field;
            }
            return wert;
        }
        public decimal GetDecimalValue(object Field)
        {
            decimal wert = 0;
            if (!(Field is DBNull))
            {
                wert = Convert.ToDecimal(Field);
            }
            return wert;
        }
        public DateTime GetDateValue(object Field)
        {
            // DBNull yields this fixed early date instead of an exception, so callers must compare
            // against it to detect a missing value.
            DateTime wert = DateTime.Parse("01.01.1800");
            if (!(Field is DBNull))
            {
                wert = (DateTime)Field;
            }
            return wert;
        }

        // --- Field --> String f. Sql
        public string SetStringValue(string Field)
        {
            string wert = "null";
            // Empty or whitespace-only input becomes the unquoted SQL keyword null; otherwise the
            // value is trimmed, single quotes are doubled and the result is quoted, so " it's "
            // becomes 'it''s'.
            if (Field.Trim() != "")
            {
                wert = "'" + Field.Trim().Replace("'", "''") + "'";
            }
            return wert;
        }
        public abstract string GetSqlDatum(DateTime pDatum);
        public abstract string GetSqlDatumZeit(DateTime pDatum);
        public abstract string GetSqlZeit(DateTime pDatum);


        // --- Tabelle LastUpdates
        private DateTime LastUpdateFrom;
        private DataTable LastUpdates = null;
        public DateTime GetLastUpdate(string TableName)
        {
            DateTime tmp_date = DateTime.Parse("01.01.1753");


            // --- Aktuell halten
            if (LastUpdateFrom.Subtract(DateTime.Now).TotalSeconds < -10)
            {
                if (LastUpdates != null)
                {
                    LastUpdates.Dispose();
                    LastUpdates = null;
                }
            }

            // --- Load LastUpdates ??
            if (LastUpdates == null)
            {
                LastUpdates = GetRecordset("select * from LastUpdates");
                LastUpdateFrom = DateTime.Now;
            }

            // --- Suchen
            if (LastUpdates != null)
            {
                // Only the first matching row is used; if none matches or the load failed, the
                // 1753 default is returned.
                foreach (DataRow tmp_row in LastUpdates.Select("Tabellenname='" + TableName.Replace("'", "''") + "'"))
                {
                    tmp_date = (DateTime)tmp_row["Datum"];
                    break;
                }
            }

            return tmp_date;
        }
        public void SetLastUpdate(string TableName)
        {
            bool found = false;
            string SafeTableName = (TableName ?? "").Replace("'", "''");
            // This replaces the shared cache with a result filtered to one table, which is why the
            // load time is reset at the end.
            LastUpdates = GetRecordset("select * from LastUpdates where Tabellenname='" + SafeTableName + "'");
            if (LastUpdates != null && LastUpdates.Rows.Count > 0)
            {
                found = true;
            }

            string cmd;
            if (found)
            {
                cmd = "update LastUpdates set Datum=" + GetSqlDatumZeit(DateTime.Now) + " where Tabellenname='" + SafeTableName + "'";
            }
            else
            {
                cmd = "insert into LastUpdates (Tabellenname, Datum) values ('" + SafeTableName + "'," + GetSqlDatumZeit(DateTime.Now) + ")";
            }

            // After the update or insert, the load time is pushed far into the past so that the
            // next GetLastUpdate reloads the full table instead of this filtered one.
            Execute(cmd);

            // --- Aktualisierung
            LastUpdateFrom = DateTime.Parse("01.01.1753");
        }

    }
}
