/*
 * Tests the login path against a fresh database per test. Database builds it through TestDb and
 * adds two centres and four users, each set up so that CheckLogin gives one outcome: accepted,
 * disabled, expired password, or an administrator of the other centre. The form test drives
 * frmLogin through its named controls and uses Dialogs.Answer to close the failure message box.
 * The other tests call CheckLogin directly on a manager, and they open its connection first.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ExportLANLETRABrivaRex;
using Xunit;

namespace ExportLANLETRABrivaRex.Tests
{
    /// <summary>The login form and the CheckLogin rules it rests on, over the SQL Server stand-in.</summary>
    public class LoginTests
    {
        const string InsertLogin = "INSERT INTO Login (IdLogin, Login, Password, Disabilitato, DataPassword, IdCentro, Amministratore) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)";

        /// <summary>Two centres and the database users; passwords coded as the program codes them.</summary>
        static Impostazioni Database()
        {
            Impostazioni imp = TestDb.Create();
            // Runs the program's start-up checks before any row is inserted; only the database
            // changes are kept, so the manager's connection is closed at once.
            TestDb.StartUp(imp).CloseConnection();
            TestDb.Exec(imp, "INSERT INTO Centri (IdCentro, Descrizione, CodiceRadar) VALUES (1, 'Centro Nord', 'R1'), (2, 'Centro Sud', NULL)");
            DateTime recente = DateTime.Today.AddMonths(-1);
            TestDb.Exec(imp, InsertLogin, 1, "mrossi", Generale.CodificaPassword("nord1"), 0, recente, 1, 0);
            TestDb.Exec(imp, InsertLogin, 2, "spento", Generale.CodificaPassword("nord1"), -1, recente, 1, 0);
            // Three months back makes CheckLogin answer "Password scaduta", while recente, one
            // month back, passes.
            TestDb.Exec(imp, InsertLogin, 3, "vecchio", Generale.CodificaPassword("nord1"), 0, DateTime.Today.AddMonths(-3), 1, 0);
            // admin belongs to centre 2 and is the only administrator; CheckLoginRules shows it
            // can still log into centre 1.
            TestDb.Exec(imp, InsertLogin, 4, "admin", Generale.CodificaPassword("admin"), 0, recente, 2, -1);
            return imp;
        }

        [Fact]
        public void LoginFormListsTheCentresRefusesAWrongPasswordAndLetsAGoodLoginThrough()
        {
            var frm = new frmLogin(Database());
            frm.Show();
            var centri = (ComboBox)frm.Controls["cmbCentro"];
            // Both centres are listed, including centre 2, whose CodiceRadar is NULL.
            Assert.Equal(new[] { "Centro Nord", "Centro Sud" }, centri.Items.Cast<Centro>().Select(c => c.Descrizione));
            centri.SelectedIndex = 0;
            frm.Controls["txtUtente"].Text = "mrossi";
            frm.Controls["txtPassword"].Text = "sbagliata";
            // A wrong password opens a message box; Dialogs.Answer presses OK and collects its
            // text, so the click does not block the test.
            var messages = Dialogs.Answer(DialogResult.OK, () => ((Button)frm.Controls["btnOK"]).PerformClick());
            Assert.Equal(new[] { "Login fallito (1)" }, messages);
            Assert.NotEqual("OK", frm.ret);
            Assert.True(frm.Visible);

            // The good password opens no dialog; frmLogin fills login with the centre's name and
            // code, sets ret to "OK" and disposes itself.
            frm.Controls["txtPassword"].Text = "nord1";
            ((Button)frm.Controls["btnOK"]).PerformClick();
            Assert.Equal("OK", frm.ret);
            Assert.Equal(1, frm.login.IdLogin);
            Assert.Equal(1, frm.login.IdCentro);
            Assert.Equal("Centro Nord", frm.login.NomeCentro);
            Assert.Equal("R1", frm.login.CodiceRadar);
            Assert.True(frm.IsDisposed);
        }

        [Fact]
        public void CheckLoginRules()
        {
            var m = new ExportLANLETRABrivaRexManager(Database());
            m.OpenConnection();
            // An empty user or password throws instead of returning a Login with an EsitoLogin.
            Assert.Equal("Specificare l'utente", Assert.Throws<Exception>(() => m.CheckLogin("", "x", 1)).Message);
            Assert.Equal("Specificare la password", Assert.Throws<Exception>(() => m.CheckLogin("mrossi", "", 1)).Message);
            // An unknown user, a wrong password and a right password for the wrong centre all give
            // the same "Login fallito (1)".
            Assert.Equal("Login fallito (1)", m.CheckLogin("nessuno", "nord1", 1).EsitoLogin);
            Assert.Equal("Login fallito (1)", m.CheckLogin("mrossi", "sud2", 1).EsitoLogin);
            Assert.Equal("Login fallito (1)", m.CheckLogin("mrossi", "nord1", 2).EsitoLogin);
            Assert.Equal("Utente disabilitato", m.CheckLogin("spento", "nord1", 1).EsitoLogin);
            Assert.Equal("Password scaduta", m.CheckLogin("vecchio", "nord1", 1).EsitoLogin);
            // "Admin" still matches the stored "admin", and the Password of the returned Login
            // comes back empty.
            Login admin = m.CheckLogin("Admin", "admin", 1);
            Assert.Equal("OK", admin.EsitoLogin);
            Assert.Equal(4, admin.IdLogin);
            Assert.Equal("", admin.Password);
        }

        [Fact]
        public void AUserNameHeldInTwoCentresLogsInOnlyToEachOwnCentre()
        {
            Impostazioni imp = Database();
            // The same user name in centre 2, with a different password.
            TestDb.Exec(imp, InsertLogin, 5, "mrossi", Generale.CodificaPassword("sud2"), 0, DateTime.Today.AddMonths(-1), 2, 0);
            var m = new ExportLANLETRABrivaRexManager(imp);
            m.OpenConnection();
            Assert.Equal(1, m.CheckLogin("mrossi", "nord1", 1).IdLogin);
            Login sud = m.CheckLogin("mrossi", "sud2", 2);
            Assert.Equal("OK", sud.EsitoLogin);
            Assert.Equal(5, sud.IdLogin);
            Assert.Equal(2, sud.IdCentro);
            // Each password works only in its own centre.
            Assert.Equal("Login fallito (1)", m.CheckLogin("mrossi", "sud2", 1).EsitoLogin);
            Assert.Equal("Login fallito (1)", m.CheckLogin("mrossi", "nord1", 2).EsitoLogin);
        }

        [Fact]
        public void CheckLoginGoesThroughTheDirectoryWhenTheCentreHoldsADirectoryString()
        {
            Impostazioni imp = Database();
            // slapd (stubs/ldap) with tests/ldap/entries.ldif: mrossi's directory password is "secret".
            // The centre's own row wins over the shared centre-0 row, stored first, that turns the directory off.
            TestDb.Exec(imp, "INSERT INTO ImpostazioniModuli (IdFunzione, IdCentro, IdScelta, ValoreSTR) VALUES (78, 0, 0, NULL)");
            // IdScelta -1 with a ValoreSTR turns the directory on for centre 1.
            TestDb.Exec(imp, "INSERT INTO ImpostazioniModuli (IdFunzione, IdCentro, IdScelta, ValoreSTR) VALUES (78, 1, -1, '127.0.0.1:389||example|dc=example,dc=org')");
            var m = new ExportLANLETRABrivaRexManager(imp);
            m.OpenConnection();
            Login login = m.CheckLogin("mrossi", "secret", 1);
            Assert.Equal("OK", login.EsitoLogin);
            Assert.Equal(1, login.IdLogin);
            // Once the directory is on, the database password "nord1" is refused as "Password non
            // valida".
            Assert.Equal("Password non valida", m.CheckLogin("mrossi", "nord1", 1).EsitoLogin);
        }
    }
}
