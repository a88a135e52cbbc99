/*
 * Lets the user pick a centre and log in. Load fills the combo with the centres read from the
 * database. OK checks user and password against the chosen centre through CheckLogin. On success
 * the returned Login takes the centre's id, name and code, ret becomes "OK" and the form closes;
 * the caller then reads ret and login. Each handler opens the manager's connection and closes it
 * in finally.
 */
using System;
using System.Windows.Forms;

namespace ExportLANLETRABrivaRex
{
    internal partial class frmLogin : Form
    {
        private ExportLANLETRABrivaRexManager m;
        private Impostazioni impostazioni;

        /// <summary>
        /// "OK" once a login is accepted; anything else means the user closed the form.
        /// </summary>
        internal string ret;
        internal Login login;

        internal frmLogin(Impostazioni _impostazioni)
        {
            InitializeComponent();
            this.impostazioni = _impostazioni;
            // Until a login is accepted, ret is "KO" and login is null.
            this.ret = "KO";
            this.login = null;
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            try
            {
                m = new ExportLANLETRABrivaRexManager(impostazioni);
                m.OpenConnection();
                cmbCentro.DisplayMember = "Descrizione";
                cmbCentro.DataSource = m.GetCentri();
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

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // The combo's items are the Centro objects returned by GetCentri.
                Centro centro = (Centro)cmbCentro.SelectedItem;
                m.OpenConnection();
                Login l = m.CheckLogin(txtUtente.Text, txtPassword.Text, centro.IdCentro);
                // When the result is not "OK", EsitoLogin holds the message shown to the user; the
                // return still runs finally, which closes the connection and restores the cursor.
                if (l.EsitoLogin != "OK")
                {
                    MessageBox.Show(l.EsitoLogin, "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // An administrator may log in to any centre: the rest of the program works on the
                // chosen one.
                l.IdCentro = centro.IdCentro;
                l.NomeCentro = centro.Descrizione;
                l.CodiceRadar = centro.CodiceRadar;
                this.login = l;
                this.ret = "OK";
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Attenzione", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                this.Cursor = Cursors.Default;
                if (m != null) m.CloseConnection();
            }
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            // Closing here leaves ret at "KO" and login null.
            this.Close();
        }
    }
}
