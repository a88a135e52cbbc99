/*
 * Exercises the manager's database jobs one at a time on fresh databases. These are the start-up
 * schema update and its keys, the confirmation date per centre, enrolment rows with their search
 * filters, the stored counters, and which records the patient query returns. Each test writes its
 * rows directly with SQL through TestDb, so every read is checked against known data. All the
 * tests in this file use centre 1, except where another centre shows that rows stay apart.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using ExportLANLETRABrivaRex;
using Xunit;

namespace ExportLANLETRABrivaRex.Tests
{
    /// <summary>The database jobs through ExportLANLETRABrivaRexManager over the SQL Server stand-in.</summary>
    public class DatabaseTests
    {
        /// <summary>A fresh database after the start-up update, as Program.Main runs it.</summary>
        static ExportLANLETRABrivaRexManager StartUp(out Impostazioni imp)
        {
            imp = TestDb.Create();
            return TestDb.StartUp(imp);
        }

        static void Patient(Impostazioni imp, int idAna, int idCentro, string cognome, int deleted, int? statoCart)
        {
            // Every patient shares the name Anna, sex F and one birth date. Only id, centre,
            // surname, Deleted and StatoCart vary.
            TestDb.Exec(imp, "INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, Deleted, StatoCart) VALUES (@p0, @p1, @p2, 'Anna', 'F', @p3, @p4, @p5)",
                idAna, idCentro, cognome, new DateTime(1970, 5, 20), deleted, statoCart);
        }

        [Fact]
        public void StartUpUpdateCreatesWhatIsMissingOnceAndFailuresThrow()
        {
            var m = StartUp(out var imp);
            // The description and the code are written with spaces around them. UpdateCodiceRadar
            // answers one changed row, and both values come back trimmed.
            TestDb.Exec(imp, "INSERT INTO Centri (IdCentro, Descrizione, CodiceLANLETRA) VALUES (1, ' Nord ', 'LN01')");
            Assert.Equal(1, m.UpdateCodiceRadar(" R1 ", 1));
            Centro centro = m.GetCentri().Single();
            Assert.Equal("Nord", centro.Descrizione);
            Assert.Equal("R1", centro.CodiceRadar);
            // The start-up update also adds protocol 141, named RADAR.
            Assert.Equal("RADAR", TestDb.Scalar(imp, "SELECT Descrizione FROM Protocolli WHERE IdProt = 141"));
            Assert.Equal(1, m.InsertDataConferma(1));

            // The keys: one confirmation per centre and protocol, and only for known protocols.
            Assert.Throws<SqlException>(() => m.InsertDataConferma(1));
            Assert.Throws<SqlException>(() => TestDb.Exec(imp, "INSERT INTO ProtocolliCentriExt (IdCentro, IdProt, DataInput) VALUES (2, 999, @p0)", DateTime.Now));

            // A second start changes nothing: tables, rows, protocol and column stay as they are.
            m.CloseConnection();
            // The same database is started again, so nothing below may have been recreated or
            // reset.
            m = TestDb.StartUp(imp);
            Assert.NotNull(m.GetDataConferma(1));
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar(imp, "SELECT COUNT(*) FROM Protocolli")));
            Assert.Equal("R1", m.GetCentri().Single().CodiceRadar);

            // Without Protocolli the foreign key fails: the update reports it and drops the new table.
            imp = TestDb.Create();
            TestDb.Exec(imp, "DROP TABLE Protocolli");
            m = new ExportLANLETRABrivaRexManager(imp);
            m.OpenConnection();
            // When called directly on an open manager, the update answers false and gives the
            // message rather than throwing. The failing SELECT below shows that
            // ProtocolliCentriExt is gone.
            Assert.False(m.CheckAggiornamentoDb(out string errore));
            Assert.StartsWith("Errore durante la creazione della chiave esterna", errore);
            Assert.Throws<SqlException>(() => TestDb.Scalar(imp, "SELECT 1 FROM ProtocolliCentriExt"));
        }

        [Fact]
        public void ConfirmationDateRoundTrip()
        {
            var m = StartUp(out _);
            // With no row yet, Get is null and Update changes 0 rows, so Update never creates the
            // row and Insert has to come first.
            Assert.Null(m.GetDataConferma(3));
            Assert.Equal(0, m.UpdateDataConferma(3));
            Assert.Equal(1, m.InsertDataConferma(3));
            DateTime? data = m.GetDataConferma(3);
            Assert.NotNull(data);
            // The stored date is the current time. The window allows two minutes before and one
            // after.
            Assert.InRange(data.Value, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
            Assert.Equal(1, m.UpdateDataConferma(3));
            // Rows are kept per centre, so centre 4 still has none.
            Assert.Null(m.GetDataConferma(4));
        }

        [Fact]
        public void EnrolmentAndCountersRoundTrip()
        {
            var m = StartUp(out var imp);
            Patient(imp, 1, 1, "Rossi", 0, 0);
            Patient(imp, 2, 1, "Verdi", 0, 0);
            Patient(imp, 3, 2, "Rosa", 0, 0);
            // Patients 1 and 2 are in centre 1 and patient 3 in centre 2. All are enrolled by
            // login 7.
            foreach (Paziente p in m.GetPazienti(1).Concat(m.GetPazienti(2)))
                m.ArruolaPaziente(p, 7);
            m.ArruolaPaziente(m.GetPazienti(1).First(p => p.IdAna == 1), 8); // enrolled again: one row

            Assert.Equal(new[] { "Rossi", "Verdi" }, m.GetPazientiArruolati(1, null, null, null).Select(p => p.Cognome));
            // The filters ignore case and surrounding spaces and match part of the surname. So "
            // ros " finds Rossi but not Verdi, and Rosa belongs to the other centre.
            Assert.Equal("Rossi", m.GetPazientiArruolati(1, " ros ", "ANNA", "F").Single().Cognome);
            // Enrolling again updated the one row's login from 7 to 8.
            Assert.Equal(8, TestDb.Scalar(imp, "SELECT IdLoginInput FROM ProtocolliDati WHERE IdAna = 1 AND IdProt = 141"));
            // DataInizio is the enrolment day, with no time part.
            Assert.Equal(DateTime.Today, TestDb.Scalar(imp, "SELECT DataInizio FROM ProtocolliDati WHERE IdAna = 2"));

            // The reset removes only centre 1's enrolments; centre 2 keeps its patient.
            m.ResetProtocolliDati(1);
            Assert.Empty(m.GetPazientiArruolati(1, null, null, null));
            Assert.Single(m.GetPazientiArruolati(2, null, null, null));

            // Counters read as null while the centre has none stored.
            Assert.Null(m.GetProtocolloRadarCount(1));
            // Every field gets a distinct value, so a value read into the wrong property shows up.
            // The date has seconds, to check that they survive.
            var stored = new Contatore { idCentro = 1, eta = 1, diabete = 2, diabeteNull = 3, hba1c = 4, hba1cNull = 5, hba1cObsoleto = 6, bmi = 7, bmiNull = 8, bmiObsoleto = 9, sistolica = 10, sistolicaNull = 11, sistolicaObsoleto = 12, egfr = 13, egfrNull = 14, egfrObsoleto = 15, classificazioniCuore = 16, scoreQ = 17, dataUltimoArruolamento = new DateTime(2026, 3, 4, 5, 6, 7) };
            m.InsertProtocolloRadarCount(stored);
            // The counters are deleted and written again, and the read below gets the second
            // write.
            m.DeleteProtocolloRadarCount(1);
            m.InsertProtocolloRadarCount(stored);
            Contatore read = m.GetProtocolloRadarCount(1);
            Assert.Equal(stored.dataUltimoArruolamento, read.dataUltimoArruolamento);
            // The properties are compared through reflection, so a property added to Contatore is
            // checked without changing the test. idCentro is left out of the comparison.
            foreach (var prop in typeof(Contatore).GetProperties().Where(p => p.Name != "idCentro"))
                Assert.Equal(prop.GetValue(stored), prop.GetValue(read));
        }

        [Fact]
        public void PatientsQueryLeavesOutDeletedAndClosedRecords()
        {
            var m = StartUp(out var imp);
            // Kept are StatoCart 0 or null. Left out are Deleted -1, StatoCart 1, a negative
            // IdAna, and the other centre.
            Patient(imp, 1, 1, "Rossi", 0, 0);
            Patient(imp, 2, 1, "Verdi", 0, null);
            Patient(imp, 3, 1, "Cancellato", -1, 0);
            Patient(imp, 4, 1, "Chiuso", 0, 1);
            Patient(imp, -5, 1, "Negativo", 0, 0);
            Patient(imp, 6, 2, "Altro", 0, 0);
            var pazienti = m.GetPazienti(1).OrderBy(p => p.IdAna).ToList();
            Assert.Equal(new[] { 1, 2 }, pazienti.Select(p => p.IdAna));
            // Fields come back as they were inserted. CodFiscale was never written, so it reads as
            // null.
            Assert.Equal(new DateTime(1970, 5, 20), pazienti[0].Ddn);
            Assert.Equal("F", pazienti[0].Sesso);
            Assert.Null(pazienti[0].CodFiscale);
        }
    }
}
