using System;
namespace ExportLANLETRABrivaRex 
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    internal partial class frmRicercaNonArruolati : Form
    {
        private IContainer components;
        private Button btnCerca;
        private GroupBox groupBox2;
        private DataGridView dataGridView1;
        private Button cmdChiudi;
        private DataGridViewTextBoxColumn IdAna;
        private DataGridViewTextBoxColumn Cognome;
        private DataGridViewTextBoxColumn Nome;
        private DataGridViewTextBoxColumn Sesso;
        private DataGridViewTextBoxColumn DDN;
        private DataGridViewTextBoxColumn CodFiscale;
        private DataGridViewTextBoxColumn LuogoNascita;
        private Button btnStampa;
        private Panel panel2;
        private ProgressBar progressBar1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem tsmiEsportaDati;
        private ToolStripMenuItem tsmiArruola;
        private ToolStripMenuItem tsmiChiudi;

        ///<summary>
        /// Clean up any resources being used.
        ///</summary>
        ///<param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        ///<summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        ///</summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRicercaNonArruolati));
            this.btnStampa = new System.Windows.Forms.Button();
            this.cmdChiudi = new System.Windows.Forms.Button();
            this.btnCerca = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.IdAna = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Cognome = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Nome = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Sesso = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DDN = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CodFiscale = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LuogoNascita = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.tsmiEsportaDati = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiArruola = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiChiudi = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnStampa
            // 
            this.btnStampa.Location = new System.Drawing.Point(712, 15);
            this.btnStampa.Name = "btnStampa";
            this.btnStampa.Size = new System.Drawing.Size(75, 23);
            this.btnStampa.TabIndex = 11;
            this.btnStampa.Text = "Stampa";
            this.btnStampa.UseVisualStyleBackColor = true;
            this.btnStampa.Click += new System.EventHandler(this.btnStampa_Click);
            // 
            // cmdChiudi
            // 
            this.cmdChiudi.Location = new System.Drawing.Point(11, 15);
            this.cmdChiudi.Name = "cmdChiudi";
            this.cmdChiudi.Size = new System.Drawing.Size(75, 23);
            this.cmdChiudi.TabIndex = 10;
            this.cmdChiudi.Text = "Chiudi";
            this.cmdChiudi.UseVisualStyleBackColor = true;
            this.cmdChiudi.Click += new System.EventHandler(this.cmdChiudi_Click);
            // 
            // btnCerca
            // 
            this.btnCerca.Location = new System.Drawing.Point(793, 15);
            this.btnCerca.Name = "btnCerca";
            this.btnCerca.Size = new System.Drawing.Size(75, 23);
            this.btnCerca.TabIndex = 9;
            this.btnCerca.Text = "Cerca";
            this.btnCerca.UseVisualStyleBackColor = true;
            this.btnCerca.Click += new System.EventHandler(this.btnCerca_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.panel2);
            this.groupBox2.Controls.Add(this.dataGridView1);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(884, 562);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Pazienti trovati: 0";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.progressBar1);
            this.panel2.Controls.Add(this.btnStampa);
            this.panel2.Controls.Add(this.btnCerca);
            this.panel2.Controls.Add(this.cmdChiudi);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(3, 504);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(878, 55);
            this.panel2.TabIndex = 15;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(105, 15);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(588, 23);
            this.progressBar1.TabIndex = 12;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.IdAna,
            this.Cognome,
            this.Nome,
            this.Sesso,
            this.DDN,
            this.CodFiscale,
            this.LuogoNascita});
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(3, 16);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(878, 543);
            this.dataGridView1.TabIndex = 0;
            // 
            // IdAna
            // 
            this.IdAna.DataPropertyName = "IdAna";
            this.IdAna.HeaderText = "IdAna";
            this.IdAna.Name = "IdAna";
            this.IdAna.ReadOnly = true;
            this.IdAna.Visible = false;
            // 
            // Cognome
            // 
            this.Cognome.DataPropertyName = "Cognome";
            this.Cognome.HeaderText = "Cognome";
            this.Cognome.Name = "Cognome";
            this.Cognome.ReadOnly = true;
            this.Cognome.Width = 160;
            // 
            // Nome
            // 
            this.Nome.DataPropertyName = "Nome";
            this.Nome.HeaderText = "Nome";
            this.Nome.Name = "Nome";
            this.Nome.ReadOnly = true;
            this.Nome.Width = 160;
            // 
            // Sesso
            // 
            this.Sesso.DataPropertyName = "Sesso";
            this.Sesso.HeaderText = "Sesso";
            this.Sesso.Name = "Sesso";
            this.Sesso.ReadOnly = true;
            this.Sesso.Width = 50;
            // 
            // DDN
            // 
            this.DDN.DataPropertyName = "Ddn";
            this.DDN.HeaderText = "Data di nascita";
            this.DDN.Name = "DDN";
            this.DDN.ReadOnly = true;
            this.DDN.Width = 110;
            // 
            // CodFiscale
            // 
            this.CodFiscale.DataPropertyName = "Cellulare";
            this.CodFiscale.HeaderText = "Telefono";
            this.CodFiscale.Name = "CodFiscale";
            this.CodFiscale.ReadOnly = true;
            this.CodFiscale.Width = 160;
            // 
            // LuogoNascita
            // 
            this.LuogoNascita.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.LuogoNascita.DataPropertyName = "LuogoNascita";
            this.LuogoNascita.HeaderText = "Luogo Nascita";
            this.LuogoNascita.Name = "LuogoNascita";
            this.LuogoNascita.ReadOnly = true;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiEsportaDati,
            this.tsmiArruola,
            this.tsmiChiudi});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(884, 24);
            this.menuStrip1.TabIndex = 3;
            // 
            // tsmiEsportaDati
            // 
            this.tsmiEsportaDati.Name = "tsmiEsportaDati";
            this.tsmiEsportaDati.Text = "Esporta dati";
            this.tsmiEsportaDati.Click += new System.EventHandler(this.tsmiEsportaDati_Click);
            // 
            // tsmiArruola
            // 
            this.tsmiArruola.Name = "tsmiArruola";
            this.tsmiArruola.Text = "Arruola";
            this.tsmiArruola.Click += new System.EventHandler(this.tsmiArruola_Click);
            // 
            // tsmiChiudi
            // 
            this.tsmiChiudi.Name = "tsmiChiudi";
            this.tsmiChiudi.Text = "Chiudi";
            this.tsmiChiudi.Click += new System.EventHandler(this.tsmiChiudi_Click);
            // 
            // frmRicercaNonArruolati
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 562);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmRicercaNonArruolati";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Progetto Radar:  Pazienti arruolati";
            this.Load += new System.EventHandler(this.frmRicerca_Load);
            this.groupBox2.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
