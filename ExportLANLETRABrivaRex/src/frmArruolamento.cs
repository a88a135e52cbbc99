/*
 * Runs the enrolment of the logged-in centre's patients. Load shows the counters saved by the
 * previous run. The Arruola button deletes the centre's previous enrolment, tests each patient
 * with PazienteArruolabile, enrols those that pass and saves new counters of why the others were
 * left out. The manager m is built in Load and reused by the click, and each handler opens the
 * connection at its start and closes it in finally. On a first enrolment the click also records
 * the confirmation date and, if missing, makes the centre's code. The caller reads ret and
 * DataConferma after the form closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExportLANLETRABrivaRex
{
    internal partial class frmArruolamento : Form
    {
        /// <summary>
        /// Created in Load and shared with the Arruola click; its connection is open only while a
        /// handler runs.
        /// </summary>
        private ExportLANLETRABrivaRexManager m;
        private Impostazioni impostazioni;
        /// <summary>
        /// Holds the logged-in user and chosen centre; the click writes a newly made CodiceRadar
        /// back into this object, so the caller sees it too.
        /// </summary>
        private Login login;
        /// <summary>
        /// True for the centre's first enrolment, which records the confirmation date and the
        /// centre's export code; a re-enrolment keeps both.
        /// </summary>
        private bool primoArruolamento;

        /// <summary>
        /// "OK" once the enrolment has run; DataConferma is then the centre's confirmation date.
        /// </summary>
        internal string ret;
        internal DateTime DataConferma { get; private set; }

        internal frmArruolamento(Impostazioni _impostazioni, Login _login, bool _primoArruolamento)
        {
            InitializeComponent();
            this.impostazioni = _impostazioni;
            this.login = _login;
            this.primoArruolamento = _primoArruolamento;
            // Stays "KO" unless the enrolment completes, so closing with Chiudi or after an error
            // reports that no enrolment ran.
            this.ret = "KO";
        }

        private void frmArruolamento_Load(object sender, EventArgs e)
        {
            try
            {
                lblCentro.Text = "Centro: " + login.NomeCentro;
                m = new ExportLANLETRABrivaRexManager(impostazioni);
                m.OpenConnection();
                // Null when the centre has no saved counters, which leaves the label's default
                // text.
                Contatore c = m.GetProtocolloRadarCount(login.IdCentro);
                if (c != null)
                {
                    lblUltimoArruolamento.Text = "Ultimo arruolamento: " + c.dataUltimoArruolamento.ToString() + Environment.NewLine
                        + "Esclusi per età: " + c.eta + Environment.NewLine
                        + "Tipo diabete assente: " + c.diabeteNull + ", diverso dal tipo 2: " + c.diabete + Environment.NewLine
                        + "HbA1c assente: " + c.hba1cNull + ", obsoleta: " + c.hba1cObsoleto + ", sotto soglia: " + c.hba1c + Environment.NewLine
                        + "BMI assente: " + c.bmiNull + ", obsoleto: " + c.bmiObsoleto + ", sotto soglia: " + c.bmi + Environment.NewLine
                        + "Sistolica assente: " + c.sistolicaNull + ", obsoleta: " + c.sistolicaObsoleto + ", sotto soglia: " + c.sistolica + Environment.NewLine
                        + "eGFR assente: " + c.egfrNull + ", obsoleto: " + c.egfrObsoleto + ", sotto soglia: " + c.egfr + Environment.NewLine
                        + "Classificazioni cuore: " + c.classificazioniCuore + Environment.NewLine
                        + "Senza terapia: " + c.scoreQ;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                if (m != null) m.CloseConnection();
            }
        }

        private void btnArruola_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Both buttons are disabled during the run because DoEvents in the loop lets the
                // form handle input; finally enables them again, also after an error.
                this.btnArruola.Enabled = false;
                this.btnChiudi.Enabled = false;
                this.progressBar1.Visible = true;

                m.OpenConnection();
                // The previous enrolment of the centre is deleted before the new one.
                m.ResetProtocolliDati(login.IdCentro);

                List<Paziente> pazienti = m.GetPazienti(login.IdCentro);
                Contatore contatore = new Contatore();
                int arruolati = 0;
                // One step per patient, so the bar follows the loop index.
                progressBar1.Maximum = pazienti.Count;
                progressBar1.Value = 0;
                for (int i = 0; i < pazienti.Count; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    // A patient left out is counted in contatore under the first check it failed.
                    if (PazienteArruolabile(pazienti[i], contatore))
                    {
                        m.ArruolaPaziente(pazienti[i], login.IdLogin.Value);
                        arruolati++;
                    }
                    progressBar1.Value = i;
                }

                contatore.idCentro = login.IdCentro;
                contatore.dataUltimoArruolamento = DateTime.Now;
                // Delete then insert keeps one counter row per centre, the one made by this run.
                m.DeleteProtocolloRadarCount(login.IdCentro);
                m.InsertProtocolloRadarCount(contatore);

                if (primoArruolamento)
                {
                    // Zero updated rows means the centre has no confirmation date yet, so one is
                    // inserted instead.
                    if (m.UpdateDataConferma(login.IdCentro) == 0)
                        m.InsertDataConferma(login.IdCentro);
                    // The export names its file with the centre's code, made once.
                    if (string.IsNullOrEmpty(login.CodiceRadar))
                    {
                        string codiceRadar = m.GenerateCodiceRadar('R', login.IdCentro);
                        m.UpdateCodiceRadar(codiceRadar, login.IdCentro);
                        login.CodiceRadar = codiceRadar;
                    }
                }

                // Read back after the update, so a re-enrolment returns the date already stored.
                this.DataConferma = m.GetDataConferma(login.IdCentro).Value;
                this.ret = "OK";
                MessageBox.Show("Arruolamento terminato." + Environment.NewLine + "Pazienti arruolati: " + arruolati.ToString(), "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                this.Cursor = Cursors.Default;
                this.btnArruola.Enabled = true;
                this.btnChiudi.Enabled = true;
                this.progressBar1.Visible = false;
                if (m != null) m.CloseConnection();
            }
        }

        private void btnChiudi_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The checks of frmRicercaNonArruolati.PazienteArruolabileNoDiab, in the same order and
        /// with the same thresholds, except that the patient must have type 2 diabetes. The first
        /// check that fails is counted in contatore and the patient is left out.
        /// </summary>
        private bool PazienteArruolabile(Paziente paz, Contatore contatore)
        {
            // An exam dated before this day one year ago is obsolete; an exam dated exactly on it
            // still passes.
            DateTime dataMinus1Yr = DateTime.Today.AddYears(-1);

            // A missing age also excludes the patient: age 74 passes, age 75 is counted under eta.
            if ((paz.Eta == null) || (paz.Eta >= 75)) { contatore.eta++; return false; }

            Nullable<int> idTipoDiab = m.GetUltimoTipoDiab(paz.IdAna);
            if (idTipoDiab == null) { contatore.diabeteNull++; return false; }
            if (idTipoDiab != 2) { contatore.diabete++; return false; }

            Esame esameHba1c = m.GetUltimoHbA1c(paz.IdAna);
            if (esameHba1c == null) { contatore.hba1cNull++; return false; }
            if (esameHba1c.DataEsame < dataMinus1Yr) { contatore.hba1cObsoleto++; return false; }
            // The threshold tests exclude at equality: with IdValore -231 a value of 7.0 is
            // counted under hba1c and 7.1 goes on. An HbA1c with any other IdValore passes this
            // test.
            if ((esameHba1c.IdValore == -231 && esameHba1c.Valore <= 7.0) || (esameHba1c.IdValore == -1651 && esameHba1c.Valore <= 53.0)) { contatore.hba1c++; return false; }

            // This exam and the next two repeat the HbA1c steps, each with a single limit: absent,
            // older than dataMinus1Yr, then at or below 27, 140 and 60.
            Esame esameBmi = m.GetUltimoEsame(paz.IdAna, -928);
            if (esameBmi == null) { contatore.bmiNull++; return false; }
            if (esameBmi.DataEsame < dataMinus1Yr) { contatore.bmiObsoleto++; return false; }
            if (esameBmi.Valore <= 27.0) { contatore.bmi++; return false; }

            Esame esameFevs = m.GetUltimoEsame(paz.IdAna, -685);
            if (esameFevs == null) { contatore.sistolicaNull++; return false; }
            if (esameFevs.DataEsame < dataMinus1Yr) { contatore.sistolicaObsoleto++; return false; }
            if (esameFevs.Valore <= 140.0) { contatore.sistolica++; return false; }

            Esame esameGfr = m.GetUltimoEgfr(paz.IdAna);
            if (esameGfr == null) { contatore.egfrNull++; return false; }
            if (esameGfr.DataEsame < dataMinus1Yr) { contatore.egfrObsoleto++; return false; }
            if (esameGfr.Valore <= 60.0) { contatore.egfr++; return false; }

            // A true result excludes the patient and is counted under classificazioniCuore.
            if (m.CheckSchedeCodificheDati(paz.IdAna)) { contatore.classificazioniCuore++; return false; }

            // Therapy: the drug records in the window, then insulin, then OADs, as in the search.
            DateTime data18MonthsAgo = DateTime.Today.AddMonths(-18);
            // Any one of the three sources within the last 18 months is enough. For example, with
            // no drug record, insulin 20 months old and OADs 6 months old, the patient passes.
            // Only when all three fail is the patient counted under scoreQ.
            if (!m.CheckFarmaciDatiDescr(paz.IdAna, data18MonthsAgo, DateTime.Today))
            {
                Esame insulina = m.GetUltimoEsame(paz.IdAna, -673);
                if (insulina == null || insulina.DataEsame < data18MonthsAgo)
                {
                    Esame oads = m.GetUltimoEsame(paz.IdAna, -686);
                    if (oads == null || oads.DataEsame < data18MonthsAgo)
                    { contatore.scoreQ++; return false; }
                }
            }

            // Reached only when every check above has passed.
            return true;
        }
    }
}
