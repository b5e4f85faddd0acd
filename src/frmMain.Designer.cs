namespace XML_Import
{
    partial class frmMain
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvTabellen = new System.Windows.Forms.ListView();
            this.colTabelle = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colDatensaetze = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colLetzteAktualisierung = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.SuspendLayout();
            // 
            // lvTabellen
            // 
            this.lvTabellen.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTabelle,
            this.colDatensaetze,
            this.colLetzteAktualisierung});
            this.lvTabellen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvTabellen.FullRowSelect = true;
            this.lvTabellen.Location = new System.Drawing.Point(0, 0);
            this.lvTabellen.Name = "lvTabellen";
            this.lvTabellen.Size = new System.Drawing.Size(484, 261);
            this.lvTabellen.TabIndex = 0;
            this.lvTabellen.UseCompatibleStateImageBehavior = false;
            this.lvTabellen.View = System.Windows.Forms.View.Details;
            // 
            // colTabelle
            // 
            this.colTabelle.Text = "Tabelle";
            // 
            // colDatensaetze
            // 
            this.colDatensaetze.Text = "Datensätze";
            // 
            // colLetzteAktualisierung
            // 
            this.colLetzteAktualisierung.Text = "Letzte Aktualisierung";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 261);
            this.Controls.Add(this.lvTabellen);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "XML-Import";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView lvTabellen;
        private System.Windows.Forms.ColumnHeader colTabelle;
        private System.Windows.Forms.ColumnHeader colDatensaetze;
        private System.Windows.Forms.ColumnHeader colLetzteAktualisierung;
    }
}
