/*
 * Lists the logged-in centre's patients who meet a chain of clinical criteria, prints that list,
 * and re-runs enrolment or exports data within deadlines counted from an enrolment confirmation
 * date. The Load handler creates the manager m, and every later action uses it. A search fetches
 * all patients of the centre and tests each one in PazienteArruolabileNoDiab against the latest
 * exams and records read through m. It keeps the matches in listaPazientiArruolabili, which feeds
 * both the grid and the print preview. While the scan runs, the search, close and print buttons
 * are locked, and UI events are pumped between patients so the progress bar can repaint.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;


namespace ExportLANLETRABrivaRex
{
    internal partial class frmRicercaNonArruolati : Form
    {
        /// <summary>
        /// Created in the Load handler and null before it runs; a search or export attempted while
        /// it is null ends in the handler's error box.
        /// </summary>
        private ExportLANLETRABrivaRexManager m;

        private Login login;
        private Impostazioni impostazioni;
        /// <summary>
        /// Set true at the start of a scan and false in its finally; the loop reads it before each
        /// patient.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Enrolment confirmation date: data export is allowed up to two years after it, and a new
        /// enrolment up to six months after it.
        /// </summary>
        private DateTime dataConferma;
        /// <summary>
        /// Null until the first scan reaches the fetch step, then replaced by a new list at each
        /// scan and reset to empty when a scan is stopped.
        /// </summary>
        private List<Paziente> listaPazientiArruolabili;

        /// <summary>
        /// Only stores its inputs; the manager is built later, in Load.
        /// </summary>
        internal frmRicercaNonArruolati(Impostazioni _impostazioni, Login _login, DateTime dataConferma)
        {
            InitializeComponent();
            this.login = _login;
            this.impostazioni = _impostazioni;
            this.dataConferma = dataConferma;
            this.listaPazientiArruolabili = null;
        }

        /// <summary>
        /// Checks the export deadline, asks for confirmation, then runs the export; the finally
        /// restores the cursor on every path, the early returns included.
        /// </summary>
        private void tsmiEsportaDati_Click(object sender, EventArgs e)
        {
            try
            {
                // The deadline has passed once two years after dataConferma lie before today:
                // confirmed 2022-03-10, export is still allowed on 2024-03-10 and refused from
                // 2024-03-11.
                if (dataConferma.AddYears(2).CompareTo(DateTime.Today) < 0)
                {
                    MessageBox.Show("L'arruolamento dei pazienti è stato eseguito il " + dataConferma.ToShortDateString() + "." + Environment.NewLine + "Il termine per l'esportazione dei dati è scaduto.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (MessageBox.Show("L'arruolamento dei pazienti è stato eseguito il " + dataConferma.ToShortDateString() + "." + Environment.NewLine + "Procedere con l'esportazione dei dati?", "Attenzione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;

                this.Cursor = Cursors.WaitCursor;
                // Export runs through the manager with the centre id and Radar code taken from the
                // login; any exception is shown in full, stack trace included.
                m.DoCallExportLANLETRA(login.IdCentro, login.CodiceRadar);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void tsmiChiudi_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the connection, runs the scan, then shows the match count (0 for a null list) and
        /// binds the list to the grid.
        /// </summary>
        private void btnCerca_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                m.OpenConnection();

                this.GetPazientiArruolabili();

                if (listaPazientiArruolabili != null)
                { groupBox2.Text = "Pazienti trovati: " + listaPazientiArruolabili.Count.ToString(); }
                else
                { groupBox2.Text = "Pazienti trovati: 0"; }

                // AutoGenerateColumns was turned off in Load, so only the designer's columns
                // appear, each filled through its DataPropertyName.
                dataGridView1.DataSource = listaPazientiArruolabili;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                this.Cursor = Cursors.Default;
                // Closes the connection whether or not the scan or OpenConnection threw.
                if (m != null) m.CloseConnection();
            }
        }

        private void cmdChiudi_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds the manager from the settings; a failure here is only reported, leaving m null.
        /// </summary>
        private void frmRicerca_Load(object sender, EventArgs e)
        {
            try
            {
                m = new ExportLANLETRABrivaRexManager(impostazioni);
                dataGridView1.AutoGenerateColumns = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void txtCercaPer_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // A carriage return (Enter) starts a search exactly as the Cerca button would.
                if (e.KeyChar == '\r')
                    btnCerca_Click(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show("[txtCercaPer_KeyPress]" + Environment.NewLine + ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void btnStampa_Click(object sender, EventArgs e)
        {
            // Before any search the list is null: the preview then shows no patients, as after a
            // cancelled scan, whose list is empty.
            frmPrint f = new frmPrint(listaPazientiArruolabili ?? new List<Paziente>());
            // Shown modeless, so this form stays usable while the preview is open.
            f.Show();
        }

        private void tsmiArruola_Click(object sender, EventArgs e)
        {
            try
            {
                // Re-enrolment is refused once six months after dataConferma lie before today:
                // confirmed 2024-01-15, it is allowed through 2024-07-15.
                if (dataConferma.AddMonths(6).CompareTo(DateTime.Today) < 0)
                {
                    MessageBox.Show("Il primo arruolamento dei pazienti è stato eseguito il " + dataConferma.ToShortDateString() + "." + Environment.NewLine + "Il termine (6 mesi) per rieseguire l'arruolamento dei pazienti è scaduto.", "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (MessageBox.Show("I dati dell'arruolamento precedente verranno cancellati." + Environment.NewLine + "Si vuole procedere ad un nuovo arruolamento dei pazienti?", "Attenzione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    frmArruolamento frmArr = null;
                    try
                    {
                        // Opens the enrolment form modally with false as its third argument; the
                        // finally disposes it however the dialog ends.
                        frmArr = new frmArruolamento(impostazioni, login, false);
                        frmArr.ShowDialog();
                    }
                    finally
                    {
                        if (frmArr != null)
                        {
                            frmArr.Dispose();
                            frmArr = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("[tsmiArruola_Click]" + Environment.NewLine + ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Returns true when every patient was examined and false when the scan was stopped or
        /// failed outside the loop. An exception for a single patient asks the user whether to go
        /// on: Yes skips that patient, No ends the scan with an empty list. The finally re-enables
        /// the buttons, hides and resets the progress bar, and closes the connection on every exit.
        /// </summary>
        private bool GetPazientiArruolabili()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                this.isBusy = true;
                this.progressBar1.Visible = true;
                this.btnCerca.Enabled = false;
                this.cmdChiudi.Enabled = false;
                this.btnStampa.Enabled = false;

                m.OpenConnection();

                List<Paziente> listaPazienti = m.GetPazienti(login.IdCentro);
                listaPazientiArruolabili = new List<Paziente>();

                // With no patients, Maximum is 0 and the loop never runs, so the method returns
                // true with an empty list.
                progressBar1.Maximum = listaPazienti.Count;
                progressBar1.Value = 0;

                for (int i = 0; i < listaPazienti.Count; i++)
                {
                    try
                    {
                        // If isBusy is false when an iteration starts, the matches found so far
                        // are dropped and the scan stops.
                        if (!this.isBusy)
                        {
                            listaPazientiArruolabili = new List<Paziente>();
                            return false;
                        }

                        // Lets the form repaint and handle input between patients; the three
                        // buttons disabled above cannot be clicked meanwhile.
                        System.Windows.Forms.Application.DoEvents();

                        if (PazienteArruolabileNoDiab(listaPazienti[i]))
                        { listaPazientiArruolabili.Add(listaPazienti[i]); }

                        progressBar1.Value = i;
                    }
                    catch (Exception ex)
                    {
                        string message = "Si è verificato un errore per il paziente con identificativo " + listaPazienti[i].IdAna.ToString() + Environment.NewLine + ex.Message;
                        if (MessageBox.Show(message + Environment.NewLine + Environment.NewLine + "Vuoi proseguire?", "Errore", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.No)
                        {
                            listaPazientiArruolabili = new List<Paziente>();
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            finally
            {
                this.Cursor = Cursors.Default;
                this.isBusy = false;
                progressBar1.Value = 0;
                this.progressBar1.Visible = false;
                this.btnCerca.Enabled = true;
                this.cmdChiudi.Enabled = true;
                this.btnStampa.Enabled = true;
                if (m != null) m.CloseConnection();

            }
        }

        /// <summary>
        /// A patient qualifies only if every test passes in order. The first failing test returns
        /// false, so the later manager queries for that patient are skipped.
        /// </summary>
        private bool PazienteArruolabileNoDiab(Paziente paz)
        {
            // Exams dated before this cut-off count as missing. On 2024-06-15 the cut-off is
            // 2023-06-15, and an exam from that same day still counts.
            DateTime dataMinus1Yr = DateTime.Today.AddYears(-1);

            // Unknown age, or age 75 and over, excludes the patient.
            if ((paz.Eta == null) || (paz.Eta >= 75)) return false;

            // Any recorded diabetes type excludes the patient; only a null result lets them
            // through.
            Nullable<int> idTipoDiab = m.GetUltimoTipoDiab(paz.IdAna);
            if (idTipoDiab != null) return false;

            Esame esameHba1c = m.GetUltimoHbA1c(paz.IdAna);
            // The latest HbA1c must exist and be recent, and its threshold depends on IdValore:
            // -231 needs more than 7.0 and -1651 more than 53.0. Any other IdValore passes on date
            // alone. For example, -1651 with 53.0 fails and with 54.0 passes.
            if (esameHba1c == null || esameHba1c.DataEsame < dataMinus1Yr || (esameHba1c.IdValore == -231 && esameHba1c.Valore <= 7.0) || (esameHba1c.IdValore == -1651 && esameHba1c.Valore <= 53.0)) return false;

            Esame esameBmi = m.GetUltimoEsame(paz.IdAna, -928);
            // The latest exam with code -928 must be recent and above 27.0; exactly 27.0 fails.
            if (esameBmi == null || esameBmi.DataEsame < dataMinus1Yr || esameBmi.Valore <= 27.0) return false;

            Esame esameFevs = m.GetUltimoEsame(paz.IdAna, -685);
            // Same rule for exam code -685, with a threshold above 140.0.
            if (esameFevs == null || esameFevs.DataEsame < dataMinus1Yr || esameFevs.Valore <= 140.0) return false;

            Esame esameGfr = m.GetUltimoEgfr(paz.IdAna);
            // The value from GetUltimoEgfr must be recent and above 60.0.
            if (esameGfr == null || esameGfr.DataEsame < dataMinus1Yr || esameGfr.Valore <= 60.0) return false;

            // A true result from CheckSchedeCodificheDati excludes the patient.
            if (m.CheckSchedeCodificheDati(paz.IdAna)) return false;

            // The window goes back 18 months; for 2024-06-15 it starts at 2022-12-15.
            DateTime data18MonthsAgo = DateTime.Today.AddMonths(-18);
            // If no drug record turns up in the window, the patient still qualifies when exam
            // -673, or failing that exam -686, is dated within it; with neither, they are
            // excluded.
            if (!m.CheckFarmaciDatiDescr(paz.IdAna, data18MonthsAgo, DateTime.Today))
            {
                Esame insulina = m.GetUltimoEsame(paz.IdAna, -673);
                if (insulina == null || insulina.DataEsame < data18MonthsAgo)
                {
                    Esame oads = m.GetUltimoEsame(paz.IdAna, -686);
                    if (oads == null || oads.DataEsame < data18MonthsAgo)
                    { return false; }
                }
            }

            // Reached only when every check above has passed.
            return true;
        }
    }
}
