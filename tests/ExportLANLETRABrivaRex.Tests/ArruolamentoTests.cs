/*
 * Builds small sets of patients, opens the enrolment form, presses its button, and then checks
 * four things: which patients were enrolled, the counters of those left out, the confirmation
 * date, and the centre code. Each test varies one input of Paziente per patient, so every patient
 * falls out under a known counter or stays in. Values default to MeseScorso, and DueAnniFa is how
 * a test makes one value too old. Database gives every test a fresh centre, so the tests share
 * nothing but these dates.
 */
using System;
using System.Windows.Forms;
using ExportLANLETRABrivaRex;
using Xunit;

namespace ExportLANLETRABrivaRex.Tests
{
    /// <summary>The enrolment form over the SQL Server stand-in.</summary>
    public class ArruolamentoTests
    {
        /// <summary>
        /// The default date of every recorded value; it is recent enough for each check.
        /// </summary>
        static readonly DateTime MeseScorso = DateTime.Today.AddMonths(-1);
        /// <summary>
        /// A value dated here counts as obsolete, as patients 5, 18, 19 and 20 show.
        /// </summary>
        static readonly DateTime DueAnniFa = DateTime.Today.AddYears(-2);

        /// <summary>Centre 1 with its user (IdLogin 1) after the start-up update.</summary>
        internal static Impostazioni Database()
        {
            Impostazioni imp = TestDb.Create();
            // StartUp applies the start-up update; its manager is closed straight away, and the
            // tables it created stay.
            TestDb.StartUp(imp).CloseConnection();
            TestDb.Exec(imp, "INSERT INTO Centri (IdCentro, Descrizione) VALUES (1, 'Centro Nord')");
            return imp;
        }

        /// <summary>
        /// A patient of centre 1 aged eta; each value given is recorded last month unless its date is
        /// given too; a null leaves it out. With the defaults the patient passes every check.
        /// </summary>
        internal static void Paziente(Impostazioni imp, int idAna, int eta = 60, int? tipoDiabete = 2,
            int hba1cId = -231, double? hba1c = 8.0, double? bmi = 30, double? sistolica = 150,
            double? egfr = 90, bool codifica = false, bool farmaci = true, DateTime? data = null)
        {
            // The birth date is eta years and one day back, so the patient has just passed the
            // birthday and is exactly eta years old today.
            TestDb.Exec(imp, "INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, DDN, Deleted) VALUES (@p0, 1, 'Paziente', 'Test', @p1, 0)",
                idAna, DateTime.Today.AddYears(-eta).AddDays(-1));
            if (tipoDiabete.HasValue)
                TestDb.Exec(imp, "INSERT INTO AnamnesiDiabetologica (IdAna, Data, TipoDiabete) VALUES (@p0, @p1, @p2)", idAna, MeseScorso, tipoDiabete);
            // The HbA1c is written under hba1cId, so a test can record it under -1651, whose
            // threshold differs from the default id's.
            Valore(imp, idAna, hba1cId, hba1c, data);
            Valore(imp, idAna, -928, bmi, data);
            Valore(imp, idAna, -685, sistolica, data);
            Valore(imp, idAna, -297, egfr, data);
            if (codifica)
                TestDb.Exec(imp, "INSERT INTO SchedeCodificheDati (IdAna, IdCodice) VALUES (@p0, -3030)", idAna);
            if (farmaci)
                TestDb.Exec(imp, "INSERT INTO FarmaciDatiDescr (IdAna, Data) VALUES (@p0, @p1)", idAna, MeseScorso);
        }

        internal static void Valore(Impostazioni imp, int idAna, int idValore, double? valore, DateTime? data)
        {
            // A null value writes no row, which is how a test makes a value missing. When data is
            // given, it replaces the last-month date.
            if (valore.HasValue)
                TestDb.Exec(imp, "INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) VALUES (@p0, @p1, @p2, @p3)", idAna, idValore, data ?? MeseScorso, valore);
        }

        /// <summary>Opens the form as its callers do and presses Arruola; returns the form and its messages.</summary>
        static frmArruolamento Arruola(Impostazioni imp, Login login, bool primoArruolamento, out string messaggio)
        {
            var frm = new frmArruolamento(imp, login, primoArruolamento);
            // The form is shown first because Button.PerformClick does nothing when the button
            // cannot be selected, and the button of a form never shown cannot be.
            frm.Show();
            // Dialogs.Answer runs the click and answers its dialogs with OK. The texts it returns
            // are joined with |, so a test can look for one message with Contains.
            messaggio = string.Join("|", Dialogs.Answer(DialogResult.OK, () => ((Button)frm.Controls["btnArruola"]).PerformClick()));
            return frm;
        }

        /// <summary>
        /// CodiceRadar is left unset here; the first enrolment fills it.
        /// </summary>
        internal static Login Utente() => new Login { IdLogin = 1, IdCentro = 1, NomeCentro = "Centro Nord" };

        /// <summary>
        /// Also used to read a single IdAna rather than a count.
        /// </summary>
        static int Conta(Impostazioni imp, string sql, params object[] args) => Convert.ToInt32(TestDb.Scalar(imp, sql, args));

        [Fact]
        public void FirstEnrolmentEnrolsThePatientsThatPassAndStoresCountersDateAndCode()
        {
            Impostazioni imp = Database();
            Paziente(imp, 1);
            Paziente(imp, 2, eta: 80);
            Paziente(imp, 3, tipoDiabete: null);
            Login login = Utente();

            // Patient 1 passes, 2 is out on age, and 3 is out on the missing diabetes type, which
            // is what the Eta and DiabeteNull counters record below.
            frmArruolamento frm = Arruola(imp, login, true, out string messaggio);

            Assert.Equal("OK", frm.ret);
            Assert.Contains("Pazienti arruolati: 1", messaggio);
            Assert.Equal(1, Conta(imp, "SELECT COUNT(*) FROM ProtocolliDati WHERE IdProt = 141"));
            Assert.Equal(1, Conta(imp, "SELECT IdAna FROM ProtocolliDati WHERE IdProt = 141 AND IdLoginInput = 1"));
            Assert.Equal(1, Conta(imp, "SELECT COUNT(*) FROM ProtocolloRadarCount WHERE IdCentro = 1 AND Eta = 1 AND DiabeteNull = 1 AND Diabete = 0 AND ScoreQ = 0"));
            // A first enrolment sets the confirmation date to today and creates a centre code,
            // kept both on the login and in Centri.
            Assert.Equal(DateTime.Today, frm.DataConferma.Date);
            Assert.Equal(DateTime.Today, Convert.ToDateTime(TestDb.Scalar(imp, "SELECT DataConferma FROM ProtocolliCentriExt WHERE IdCentro = 1 AND IdProt = 141")).Date);
            Assert.False(string.IsNullOrEmpty(login.CodiceRadar));
            Assert.Equal(login.CodiceRadar, TestDb.Scalar(imp, "SELECT CodiceRadar FROM Centri WHERE IdCentro = 1"));
        }

        [Fact]
        public void EachCheckCountsThePatientsItLeavesOutAndTheHbA1cThresholdFollowsItsUnit()
        {
            Impostazioni imp = Database();
            // Patients 1 to 15 each fail one check with everything else at its default, so each
            // counter is expected to be 1. Only hba1c is 2, because 6 and 7 both fail the
            // threshold.
            Paziente(imp, 1, eta: 75);
            Paziente(imp, 2, tipoDiabete: null);
            Paziente(imp, 3, tipoDiabete: 1);
            Paziente(imp, 4, hba1c: null);
            Paziente(imp, 5, data: DueAnniFa);
            // 7.0 under the default id and 53 under -1651 are left out, while 7.1 (patient 17) and
            // 54 (patient 16) pass. So the cut lies above 7.0 for the default id and between 53
            // and 54 for -1651.
            Paziente(imp, 6, hba1c: 7.0);
            Paziente(imp, 7, hba1cId: -1651, hba1c: 53.0);
            Paziente(imp, 8, bmi: null);
            Paziente(imp, 9, bmi: 27);
            Paziente(imp, 10, sistolica: null);
            Paziente(imp, 11, sistolica: 140);
            Paziente(imp, 12, egfr: null);
            Paziente(imp, 13, egfr: 60);
            Paziente(imp, 14, codifica: true);
            Paziente(imp, 15, farmaci: false);
            Paziente(imp, 16, hba1cId: -1651, hba1c: 54.0);
            // Patient 17 has no drug record, like 15, yet is enrolled. The value 20 under id -673
            // lets it through the check that leaves 15 out.
            Paziente(imp, 17, hba1c: 7.1, farmaci: false);
            TestDb.Exec(imp, "INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) VALUES (17, -673, @p0, 20)", MeseScorso);
            // Only the HbA1c is old for 5; BMI, value -685 and eGFR each old on their own:
            Paziente(imp, 18, bmi: null, sistolica: null, egfr: null);
            // Patient 18 also lacks the sistolica and eGFR values, yet only bmiObsoleto counts it.
            // A patient left out is counted once, at the first check it fails, and 18 and 19 show
            // that BMI comes before sistolica and sistolica before eGFR.
            Valore(imp, 18, -928, 30, DueAnniFa);
            Paziente(imp, 19, sistolica: null, egfr: null);
            Valore(imp, 19, -685, 150, DueAnniFa);
            Paziente(imp, 20, egfr: null);
            Valore(imp, 20, -297, 90, DueAnniFa);

            frmArruolamento frm = Arruola(imp, Utente(), true, out string messaggio);

            Assert.Equal("OK", frm.ret);
            // Only 16 and 17 pass, and nothing else is enrolled.
            Assert.Equal(2, Conta(imp, "SELECT COUNT(*) FROM ProtocolliDati WHERE IdProt = 141 AND IdAna IN (16, 17)"));
            Assert.Equal(2, Conta(imp, "SELECT COUNT(*) FROM ProtocolliDati"));
            var m = new ExportLANLETRABrivaRexManager(imp);
            m.OpenConnection();
            Contatore c = m.GetProtocolloRadarCount(1);
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, new[] {
                c.eta, c.diabeteNull, c.diabete, c.hba1cNull, c.hba1cObsoleto, c.hba1c, c.bmiNull, c.bmiObsoleto, c.bmi,
                c.sistolicaNull, c.sistolicaObsoleto, c.sistolica, c.egfrNull, c.egfrObsoleto, c.egfr, c.classificazioniCuore, c.scoreQ });
        }

        [Fact]
        public void ReEnrolmentDeletesThePreviousEnrolmentAndKeepsTheFirstDate()
        {
            Impostazioni imp = Database();
            Paziente(imp, 1);
            Paziente(imp, 2);
            Login login = Utente();
            Arruola(imp, login, true, out _);
            DateTime primaData = DateTime.Today.AddMonths(-2);
            // The confirmation date is moved two months back so that the test can tell whether
            // re-enrolment overwrites it.
            TestDb.Exec(imp, "UPDATE ProtocolliCentriExt SET DataConferma = @p0", primaData);
            string codice = login.CodiceRadar;
            // Patient 2 no longer qualifies: a newer BMI under the threshold.
            Valore(imp, 2, -928, 25, DateTime.Today);

            // With primoArruolamento false, the earlier rows are removed and the patients are
            // checked again, while the first date and the centre code stay.
            frmArruolamento frm = Arruola(imp, login, false, out _);

            Assert.Equal("OK", frm.ret);
            Assert.Equal(1, Conta(imp, "SELECT COUNT(*) FROM ProtocolliDati WHERE IdAna = 1"));
            Assert.Equal(0, Conta(imp, "SELECT COUNT(*) FROM ProtocolliDati WHERE IdAna = 2"));
            // The Bmi counter now holds patient 2. Its newest BMI of 25 leaves it out, even though
            // the older 30 passed.
            Assert.Equal(1, Conta(imp, "SELECT Bmi FROM ProtocolloRadarCount WHERE IdCentro = 1"));
            Assert.Equal(primaData, frm.DataConferma);
            Assert.Equal(codice, login.CodiceRadar);
            Assert.Equal(codice, TestDb.Scalar(imp, "SELECT CodiceRadar FROM Centri WHERE IdCentro = 1"));
        }
    }
}
