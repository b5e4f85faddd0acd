/*
 * Tests clsData_SQLServer against the server process shared through the StandIn collection
 * fixture, and tests the literal formats of clsData_Access without a connection. Each test builds
 * a fresh backend with Server.Neu(). The database file stays the same for the whole collection,
 * and it already contains LastUpdates. Tables created here therefore use names that no other test
 * uses.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace XML_Import.Tests
{
    [Collection("StandIn")]
    public class DatenTests
    {
        private readonly StandIn Server;

        public DatenTests(StandIn Server)
        {
            this.Server = Server;
        }

        [Fact]
        public void Connect_und_Disconnect_verschachteln()
        {
            clsData_SQLServer Data = Server.Neu();

            // Connect may be nested: each call raises ConnectionCount, and each Disconnect lowers
            // it by one.
            Assert.True(Data.Connect());
            Assert.True(Data.Connect());
            Assert.Equal(2, Data.ConnectionCount);
            Assert.NotNull(Data.GetRecordset("select * from LastUpdates"));
            Assert.True(Data.Disconnect());
            Assert.Equal(1, Data.ConnectionCount);
            Assert.True(Data.Disconnect());
            Assert.Equal(0, Data.ConnectionCount);
        }

        [Fact]
        public void Execute_mit_Werten_GetRecordset_und_DeleteDataRows()
        {
            clsData_SQLServer Data = Server.Neu();
            Assert.True(Data.Execute("create table Werte (Nr int, Name nvarchar(50), Preis float, Datum datetime)"));
            DateTime Datum = new DateTime(2026, 12, 13, 19, 5, 7);

            // Values go in positionally as @p0 to @p3; the quote in O'Neil is sent as a parameter,
            // not as part of the SQL text.
            Assert.True(Data.Execute("insert into Werte (Nr, Name, Preis, Datum) values (@p0, @p1, @p2, @p3)", 1, "O'Neil", 2.5, Datum));
            // Null arguments are stored as DBNull, as the read back of row two shows.
            Assert.True(Data.Execute("insert into Werte (Nr, Name, Preis, Datum) values (@p0, @p1, @p2, @p3)", 2, null, 3.0, null));
            DataTable Tabelle = Data.GetRecordset("select * from Werte order by Nr");

            Assert.Equal(2, Tabelle.Rows.Count);
            Assert.Equal(1, Tabelle.Rows[0]["Nr"]);
            Assert.Equal("O'Neil", Tabelle.Rows[0]["Name"]);
            Assert.Equal(2.5, Tabelle.Rows[0]["Preis"]);
            Assert.Equal(Datum, Tabelle.Rows[0]["Datum"]);
            Assert.Equal(DBNull.Value, Tabelle.Rows[1]["Name"]);

            // The second argument is appended to the delete as its where clause, leading space
            // included; frmMain passes "" to delete all rows.
            Assert.True(Data.DeleteDataRows("Werte", " where Nr=1"));
            Tabelle = Data.GetRecordset("select * from Werte");
            Assert.Equal(2, Data.GetIntValue(Tabelle.Rows[0]["Nr"]));
            Assert.Single(Tabelle.Rows);
        }

        [Fact]
        public void Fehler_werden_protokolliert()
        {
            clsData_SQLServer Data = Server.Neu();
            // The log is removed first, so the check below sees only this test's errors.
            File.Delete("Errorlog.txt");

            // Errors return null or false instead of throwing, are written to Errorlog.txt, and
            // leave ConnectionCount at 0.
            Assert.Null(Data.GetRecordset("select * from Fehlt"));
            Assert.False(Data.Execute("insert into Fehlt (Nr) values (@p0)", 1));
            Assert.Contains("Fehlt", StandIn.Fehlerlog());
            Assert.Equal(0, Data.ConnectionCount);
        }

        [Fact]
        public void SetLastUpdate_und_GetLastUpdate()
        {
            clsData_SQLServer Data = Server.Neu();
            // SQL Server literals are quoted as day/month/year followed by the time.
            Assert.Equal("'13/12/2026 19:05:07'", Data.GetSqlDatumZeit(new DateTime(2026, 12, 13, 19, 5, 7)));

            Data.SetLastUpdate("Kunden");
            // The second call must update the same row, not add one, as the Single check below
            // requires.
            Data.SetLastUpdate("Kunden");
            DateTime Zeit = Data.GetLastUpdate("Kunden");

            Assert.InRange((DateTime.Now - Zeit).TotalSeconds, 0, 5);
            Assert.Single(Data.GetRecordset("select * from LastUpdates where Tabellenname='Kunden'").Rows);
            // A table with no entry yields a fixed minimum date instead of an error.
            Assert.Equal(new DateTime(1753, 1, 1), Data.GetLastUpdate("Keine"));
        }

        [Fact]
        public void BuildConnectString_nach_LoginType()
        {
            clsData_SQLServer Data = Server.Neu();
            Assert.Equal("Data Source=" + Server.Server + ";Initial Catalog=XML_Import;User Id=sa;Password=geheim;", Data.ConnectString);

            // A changed setting takes effect only after Init is called again; LoginType 0 switches
            // to Integrated Security.
            Data.SetConfig("LoginType", "0");
            Data.Init();
            Assert.Equal("Data Source=" + Server.Server + ";Initial Catalog=XML_Import;Integrated Security=SSPI;", Data.ConnectString);
        }

        [Fact]
        public void Access_ohne_Verbindung()
        {
            clsData_Access Data = new clsData_Access();
            Data.SetConfig("Datenbank", "C:\\Daten\\Import.mdb");
            Data.Init();
            DateTime Datum = new DateTime(2026, 12, 13, 19, 5, 7);

            // Access uses the Jet provider and #-delimited year/month/day literals, and no
            // connection is opened.
            Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\\Daten\\Import.mdb", Data.ConnectString);
            Assert.Equal("#2026/12/13#", Data.GetSqlDatum(Datum));
            Assert.Equal("#2026/12/13 19:05:07#", Data.GetSqlDatumZeit(Datum));
            Assert.Equal("#19:05:07#", Data.GetSqlZeit(Datum));
        }
    }
}
