/*
 * Provides the server that the database tests connect to, as an xUnit collection fixture. It
 * starts python3 with stubs/sqlserver.py, port 0, a new temporary database file and
 * src/LastUpdates.sql. It then reads the address from the first output line and kills the process
 * on Dispose. Test parallelization is disabled for the whole assembly, so all tests of the
 * collection share this one process in turn.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XML_Import.Tests
{
    /// <summary>
    /// Startet den SQL-Server-Ersatz aus stubs/ auf einem freien Port mit einer neuen Datenbankdatei
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// Goes four levels up from the test output directory to the folder that holds stubs and
        /// src.
        /// </summary>
        public static readonly string Projekt = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public readonly string Server;
        private readonly Process Prozess;

        public StandIn()
        {
            string Datei = Path.Combine(Path.GetTempPath(), "xml_import_" + Guid.NewGuid().ToString("N") + ".db");
            ProcessStartInfo Info = new ProcessStartInfo("python3", String.Format("\"{0}\" 0 \"{1}\" \"{2}\"",
                Path.Combine(Projekt, "stubs", "sqlserver.py"), Datei, Path.Combine(Projekt, "src", "LastUpdates.sql")));
            Info.UseShellExecute = false;
            Info.RedirectStandardOutput = true;
            Prozess = Process.Start(Info);
            // --- "listening on 127.0.0.1,PORT"
            Server = Prozess.StandardOutput.ReadLine().Split(' ')[2];
        }

        // --- Backend, so eingerichtet wie in Allgemein.Main
        public clsData_SQLServer Neu()
        {
            clsData_SQLServer Data = new clsData_SQLServer();
            Data.SetConfig("SQLServer", Server);
            Data.SetConfig("Datenbank", "XML_Import");
            Data.SetConfig("LoginType", "1");
            Data.SetConfig("Username", "sa");
            Data.SetConfig("Password", "geheim");
            // Init must come after the SetConfig calls, because it builds the connect string from
            // them.
            Data.Init();
            return Data;
        }

        public static string Fehlerlog(string Ordner = "")
        {
            // With the default empty folder, the path is relative to the current working
            // directory.
            string Datei = Path.Combine(Ordner, "Errorlog.txt");
            return File.Exists(Datei) ? File.ReadAllText(Datei) : "";
        }

        public void Dispose()
        {
            Prozess.Kill();
        }
    }

    /// <summary>
    /// Binds the name "StandIn" used by DatenTests and ImportTests to one shared StandIn instance.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
