/*
 * Imports the file named by XMLFile into the database held in Data. Both are reached through the
 * static import of Allgemein, so they must be set before the form loads. On Load, each table that
 * the DataSet infers from the XML is emptied in the database and then refilled row by row. Its
 * last-update time is stored only when the delete and every insert succeeded. Each table then gets
 * one ListView row with its name, the inserted count and the stored time.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using static XML_Import.Allgemein;

namespace XML_Import
{
    /// <summary>
    /// Liest die XML-Datei in die Datenbank ein
    /// </summary>
    public partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            try
            {
                // --- XML-Datei lesen: jedes wiederholte Element wird eine Tabelle
                DataSet XML = new DataSet();
                XML.ReadXml(XMLFile);

                foreach (DataTable Tabelle in XML.Tables)
                {
                    // --- Tabelle leeren und neu füllen
                    bool Geleert = Data.DeleteDataRows(Tabelle.TableName, "");

                    string Spalten = String.Join(", ", Tabelle.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                    // Placeholders are numbered by column ordinal so they line up with ItemArray;
                    // for columns Nr and Name this gives "(Nr, Name) values (@p0, @p1)".
                    string Werte = String.Join(", ", Tabelle.Columns.Cast<DataColumn>().Select(c => "@p" + c.Ordinal));
                    string SQL = "insert into " + Tabelle.TableName + " (" + Spalten + ") values (" + Werte + ")";

                    int Anzahl = 0;
                    foreach (DataRow Zeile in Tabelle.Rows)
                    {
                        // A failed insert is not counted, and the loop goes on with the next row.
                        if (Data.Execute(SQL, Zeile.ItemArray))
                        {
                            Anzahl++;
                        }
                    }

                    // --- LastUpdates nur, wenn die Tabelle geleert und alle Datensätze eingelesen wurden
                    if (Geleert && Anzahl == Tabelle.Rows.Count)
                    {
                        Data.SetLastUpdate(Tabelle.TableName);
                    }

                    lvTabellen.Items.Add(new ListViewItem(new string[] { Tabelle.TableName, Anzahl.ToString(), Data.GetLastUpdate(Tabelle.TableName).ToString() }));
                }
            }
            catch (Exception ex)
            {
                // An exception skips all remaining tables, but the columns below are still sized.
                WriteError(ex);
            }

            lvTabellen.AutoSizeColumns();
        }
    }
}
