/*
 * Shows a print preview of a patient list. On load, the list given to the constructor is copied
 * into an Anagrafica DataTable, which becomes the data source of a new crStampaPazienti report
 * shown in the viewer.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ExportLANLETRABrivaRex
{
    public partial class frmPrint : System.Windows.Forms.Form
    {
        List<Paziente> pazienti;
        /// <summary>
        /// Stores the list for frmPrint_Load, which iterates over it, so it must not be null by the
        /// time the form loads.
        /// </summary>
        public frmPrint(List<Paziente> _pazienti)
        {
            InitializeComponent();
            this.pazienti = _pazienti;
        }

        private void frmPrint_Load(object sender, EventArgs e)
        {
            DataTable dt = this.PrepareEmptyPrintAnagraficaTable();
            DataRow r;
            foreach (Paziente paz in this.pazienti)
            {
                r = dt.NewRow();
                r["Cognome"] = paz.Cognome;
                r["Nome"] = paz.Nome;
                r["Sesso"] = paz.Sesso;
                // Only the date part is stored. A missing birth date becomes DBNull so that the
                // typed DateTime column accepts it.
                r["DDN"] = paz.Ddn.HasValue ? (object)paz.Ddn.Value.Date : DBNull.Value;
                r["LuogoNascita"] = paz.LuogoNascita;
                r["Cellulare"] = paz.Cellulare;
                dt.Rows.Add(r);
            }

            dt.AcceptChanges();
            crStampaPazienti stampaPazienti = new crStampaPazienti();
            // A new report instance replaces the one set in InitializeComponent, and the table is
            // attached to it afterwards.
            this.crystalReportViewer1.ReportSource = stampaPazienti;
            stampaPazienti.SetDataSource(dt);
        }

        /// <summary>
        /// Column names here must match the ones the load loop writes, or setting a row value
        /// throws.
        /// </summary>
        private DataTable PrepareEmptyPrintAnagraficaTable()
        {
            DataTable dt = new DataTable("Anagrafica");
            DataColumn dc = new DataColumn("Cognome", System.Type.GetType("System.String"));
            dt.Columns.Add(dc);
            dc = new DataColumn("Nome", System.Type.GetType("System.String"));
            dt.Columns.Add(dc);
            dc = new DataColumn("Sesso", System.Type.GetType("System.String"));
            dt.Columns.Add(dc);
            dc = new DataColumn("DDN", System.Type.GetType("System.DateTime"));
            dt.Columns.Add(dc);            
            dc = new DataColumn("LuogoNascita", System.Type.GetType("System.String"));
            dt.Columns.Add(dc);            
            dc = new DataColumn("Cellulare", System.Type.GetType("System.String"));
            dt.Columns.Add(dc);            
            
            dt.AcceptChanges();

            return dt;
        }
    }
}
