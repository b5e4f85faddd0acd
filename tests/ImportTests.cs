/*
 * Runs the import end to end against the shared server fixture, in two ways. First, frmMain is
 * shown inside the test process with Allgemein.Data and Allgemein.XMLFile set directly, and its
 * ListView rows are read back. Second, XML_Import.exe is started as its own process under mono,
 * with a settings.ini written next to it. The XML written by XMLDatei yields two tables, and each
 * test uses its own table names because the database is shared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XML_Import.Tests
{
    [Collection("StandIn")]
    public class ImportTests
    {
        private readonly StandIn Server;

        public ImportTests(StandIn Server)
        {
            this.Server = Server;
        }

        private string XMLDatei(string Tabelle1, string Tabelle2)
        {
            string Datei = Path.GetTempFileName();
            // DataSet.ReadXml turns each repeated element into a table with the element's name:
            // two rows of Nr and Name, including an umlaut and a quote, then three rows of Nr and
            // Preis.
            File.WriteAllText(Datei, "<Daten>" +
                "<" + Tabelle1 + "><Nr>1</Nr><Name>Müller</Name></" + Tabelle1 + ">" +
                "<" + Tabelle1 + "><Nr>2</Nr><Name>O'Neil</Name></" + Tabelle1 + ">" +
                "<" + Tabelle2 + "><Nr>10</Nr><Preis>0.15</Preis></" + Tabelle2 + ">" +
                "<" + Tabelle2 + "><Nr>11</Nr><Preis>0.10</Preis></" + Tabelle2 + ">" +
                "<" + Tabelle2 + "><Nr>12</Nr><Preis>1.5</Preis></" + Tabelle2 + "></Daten>");
            return Datei;
        }

        // --- frmMain im Testprozess zeigen, Tabelle, Anzahl, Datum aus der ListView
        private string[] Importieren(clsData Data, string Datei)
        {
            // These must be set before the form is constructed, because the Load handler reads
            // them.
            Allgemein.Data = Data;
            Allgemein.XMLFile = Datei;
            using (frmMain Form = new frmMain())
            {
                // The whole import runs synchronously in the Load handler during Show, so the list
                // is already filled when the items are read.
                Form.Show();
                Application.DoEvents();
                ListView Liste = Form.Controls.OfType<ListView>().Single();
                // Each row becomes "table count lastupdate", the same text the assertions build.
                return Liste.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text + " " + i.SubItems[2].Text).ToArray();
            }
        }

        [Fact]
        public void frmMain_importiert_alle_Tabellen()
        {
            clsData_SQLServer Data = Server.Neu();
            Data.Execute("create table Kunden1 (Nr int primary key, Name nvarchar(100))");
            Data.Execute("create table Artikel1 (Nr int primary key, Preis float)");
            // This old row must be gone after the import, proving that the table is emptied first,
            // so only 2 rows remain.
            Data.Execute("insert into Kunden1 (Nr, Name) values (@p0, @p1)", 99, "alt");

            string[] Liste = Importieren(Data, XMLDatei("Kunden1", "Artikel1"));

            string Heute = Data.GetLastUpdate("Kunden1").ToString();
            Assert.StartsWith(DateTime.Today.ToString().Split(' ')[0], Heute);
            Assert.Equal(new[] { "Kunden1 2 " + Heute, "Artikel1 3 " + Data.GetLastUpdate("Artikel1") }, Liste);
            Assert.Equal("O'Neil", Data.GetRecordset("select Name from Kunden1 where Nr=2").Rows[0]["Name"]);
            Assert.Equal(2, Data.GetRecordset("select * from Kunden1").Rows.Count);
            // ReadXml infers string columns, so "1.5" reaches the float column through the
            // server's conversion.
            Assert.Equal(1.5, Data.GetRecordset("select Preis from Artikel1 where Nr=12").Rows[0]["Preis"]);
        }

        [Fact]
        public void frmMain_fehlende_Tabelle_wird_uebersprungen()
        {
            clsData_SQLServer Data = Server.Neu();
            Data.Execute("create table Artikel2 (Nr int primary key, Preis float)");
            File.Delete("Errorlog.txt");

            // Fehlt2 has no database table: its delete and inserts fail without an exception, so
            // it shows 0 rows and the fixed minimum date, gets no LastUpdates row, and Artikel2 is
            // still imported.
            string[] Liste = Importieren(Data, XMLDatei("Fehlt2", "Artikel2"));

            Assert.Equal("Fehlt2 0 " + new DateTime(1753, 1, 1), Liste[0]);
            Assert.Equal("Artikel2 3 " + Data.GetLastUpdate("Artikel2"), Liste[1]);
            Assert.Contains("Fehlt2", StandIn.Fehlerlog());
            Assert.Empty(Data.GetRecordset("select * from LastUpdates where Tabellenname='Fehlt2'").Rows);
            Assert.Equal(3, Data.GetRecordset("select * from Artikel2").Rows.Count);
        }

        // --- XML_Import.exe als eigener Prozess, settings.ini neben der exe
        private Process Starten(string Settings, string Ordner)
        {
            // The file is rewritten on each start and holds only an [Allgemein] section with the
            // given settings.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini"), "[Allgemein]\n" + Settings);
            // The working directory decides where Errorlog.txt is written; MONO_IOMAP=all lets
            // mono treat path case and separators loosely.
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XML_Import.exe") + "\"");
            Info.UseShellExecute = false;
            Info.WorkingDirectory = Ordner;
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(Info);
        }

        private string Anmeldung(string Server)
        {
            // LoginType=1 selects user and password, matching the settings made by StandIn.Neu.
            return "DatenbankArt=SQLServer\nSQLServer=" + Server + "\nDatenbank=XML_Import\nLoginType=1\nUsername=sa\nPassword=geheim\n";
        }

        [Fact]
        public void Start_bricht_ab_ohne_Datenbank_oder_ImportXML()
        {
            string Ordner = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Binding to port 0 and releasing the port gives an address where nothing listens, so
            // the connection must fail.
            TcpListener Frei = new TcpListener(IPAddress.Loopback, 0);
            Frei.Start();
            int Port = ((IPEndPoint)Frei.LocalEndpoint).Port;
            Frei.Stop();

            Process Prozess = Starten(Anmeldung("127.0.0.1," + Port) + "ImportXML=daten.xml\n", Ordner);
            Assert.True(Prozess.WaitForExit(60000));
            Assert.Contains("Es konnte keine Verbindung zur Datenbank hergestellt werden.", StandIn.Fehlerlog(Ordner));

            // This time the database is reachable but ImportXML is missing, which gives the second
            // message in the same log folder.
            Prozess = Starten(Anmeldung(Server.Server), Ordner);
            Assert.True(Prozess.WaitForExit(60000));
            Assert.Contains("Die einzulesende XML-Datei konnte nicht ermittelt werden.", StandIn.Fehlerlog(Ordner));
        }

        [Fact]
        public void Start_importiert_die_XML_Datei()
        {
            clsData_SQLServer Data = Server.Neu();
            Data.Execute("create table Kunden3 (Nr int primary key, Name nvarchar(100))");
            Data.Execute("create table Artikel3 (Nr int primary key, Preis float)");

            Process Prozess = Starten(Anmeldung(Server.Server) + "ImportXML=" + XMLDatei("Kunden3", "Artikel3") + "\n", Path.GetTempPath());
            try
            {
                // Polls up to 120 times at 500 ms, about one minute, until Artikel3 has a
                // LastUpdates row; Artikel3 is written second, so both tables are done by then.
                for (int i = 0; i < 120 && Data.GetRecordset("select * from LastUpdates where Tabellenname='Artikel3'").Rows.Count == 0; i++)
                {
                    Thread.Sleep(500);
                }
                // The process is expected to still be running after the import, so finally kills
                // it.
                Assert.False(Prozess.HasExited);
                Assert.Equal(2, Data.GetRecordset("select * from Kunden3").Rows.Count);
                Assert.Equal(3, Data.GetRecordset("select * from Artikel3").Rows.Count);
            }
            finally
            {
                Prozess.Kill();
            }
        }
    }
}
