using System;
using System.Linq;
using System.Windows.Forms;
using ExportLANLETRABrivaRex;
using Xunit;

namespace ExportLANLETRABrivaRex.Tests
{
    /// <summary>Cerca in the search form over the SQL Server stand-in.</summary>
    public class RicercaTests
    {
        /// <summary>
        /// Cerca lists the centre's patients that meet the criteria with no diabetes type on record,
        /// therapy through insulin alone counting within 18 months, and counts them in the group box.
        /// </summary>
        [Fact]
        public void CercaListsTheCentresPatientsWithoutADiabetesTypeThatMeetTheCriteria()
        {
            Impostazioni imp = ArruolamentoTests.Database();
            ArruolamentoTests.Paziente(imp, 1, tipoDiabete: null);
            ArruolamentoTests.Paziente(imp, 2, tipoDiabete: null, farmaci: false);
            ArruolamentoTests.Valore(imp, 2, -673, 20, DateTime.Today.AddMonths(-15));
            ArruolamentoTests.Paziente(imp, 3);
            ArruolamentoTests.Paziente(imp, 4, tipoDiabete: null, hba1c: null);
            ArruolamentoTests.Valore(imp, 4, -231, 8.0, DateTime.Today.AddMonths(-13));
            ArruolamentoTests.Paziente(imp, 5, tipoDiabete: null, codifica: true);
            ArruolamentoTests.Paziente(imp, 6, tipoDiabete: null);
            ArruolamentoTests.Paziente(imp, 7, tipoDiabete: null);
            TestDb.Exec(imp, "UPDATE AnagDati SET IdCentro = 2 WHERE IdAna = 6");
            TestDb.Exec(imp, "UPDATE AnagDati SET Deleted = -1 WHERE IdAna = 7");

            using (var form = new frmRicercaNonArruolati(imp, ArruolamentoTests.Utente(), DateTime.Today))
            {
                form.Show();
                ((Button)form.Controls.Find("btnCerca", true).Single()).PerformClick();

                var grid = (DataGridView)form.Controls.Find("dataGridView1", true).Single();
                Assert.Equal(new[] { 1, 2 }, grid.Rows.Cast<DataGridViewRow>().Select(r => ((Paziente)r.DataBoundItem).IdAna));
                Assert.Equal("Pazienti trovati: 2", form.Controls.Find("groupBox2", true).Single().Text);
            }
        }
    }
}
