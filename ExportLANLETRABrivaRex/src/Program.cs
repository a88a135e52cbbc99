/*
 * Starts the desktop application: it loads settings, then uses the manager to open the database,
 * check that it is updated, and make sure the protocol and the radar-code field exist, closing the
 * connection afterwards. A failure at any of these steps shows an error box and ends the program.
 * After a successful login, a centre with no confirmation date goes through the enrolment form
 * first, which supplies one. The search form for non-enrolled patients opens last with that date.
 */
using System;
using System.Windows.Forms;
using CymeDor;

namespace ExportLANLETRABrivaRex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Declared outside the try so the settings stay available to the forms opened later.
            Impostazioni imp = null;
            try
            {
                imp = new Impostazioni();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile procedere:" + Environment.NewLine + ex.Message, "Errore inizializzazione impostazioni",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Declared before the outer try so the finally block can close it and the later
            // confirmation-date lookup can reuse it.
            ExportLANLETRABrivaRexManager emm = null;
            try
            {
                string error;
                emm = new ExportLANLETRABrivaRexManager(imp);
                try
                {
                    emm.OpenConnection();
                    // When the update check fails, error carries the message shown to the user.
                    if (!emm.CheckAggiornamentoDb(out error))
                    {
                        MessageBox.Show(error, "Errore Aggiornamento Database",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Impossibile procedere:" + Environment.NewLine + ex.Message, "Errore Aggiornamento Database (0)",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    emm.CheckExistProtocolloBrivaRex();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Impossibile procedere:" + Environment.NewLine + ex.Message, "Errore Verifica esistenza protocollo",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    emm.CheckCampoCodiceRadar();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Impossibile procedere:" + Environment.NewLine + ex.Message, "Errore Verifica campo codice export",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile procedere:" + Environment.NewLine + ex.Message, "Errore Inizializzazione database",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // The null-conditional call covers a constructor that threw; this finally also
                // runs after each early return above.
                emm?.CloseConnection();
            }

            frmLogin frm = new frmLogin(imp);
            frm.ShowDialog();
            // Any result other than OK ends the program without a message.
            if (frm.ret != "OK")
                return;
            if (frm.login == null || !frm.login.IdLogin.HasValue)
            {
                MessageBox.Show("Si è verificato un errore in fase di login");
                return;
            }
            DateTime? dtConf;
            try
            {
                // The connection was closed after the startup checks, so it is reopened here.
                emm.OpenConnection();
                dtConf = emm.GetDataConferma(frm.login.IdCentro);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossibile procedere:" + Environment.NewLine + ex.Message, "Errore Aggiornamento Database (0)",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                emm?.CloseConnection();
            }
            if (!dtConf.HasValue)
            {
                frmArruolamento frmArr = new frmArruolamento(imp, frm.login, true);
                frmArr.ShowDialog();
                if (frmArr.ret != "OK")
                    return;
                // The enrolment form's date replaces the missing one before the search form reads
                // dtConf.Value.
                dtConf = frmArr.DataConferma;
            }
            frmRicercaNonArruolati frmR = new frmRicercaNonArruolati(imp, frm.login, dtConf.Value);
            frmR.ShowDialog();
        }
    }
}
