/*
 * Tests the Stampa preview by reading back the rows of the DataGridView held inside frmPrint's
 * CrystalReportViewer. One test builds frmPrint directly from two patients. The other clicks
 * btnStampa in frmRicercaNonArruolati before any search, then looks for the frmPrint that the
 * click opened. Application.DoEvents lets the shown form handle its pending messages before the
 * grid is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using Xunit;

namespace ExportLANLETRABrivaRex.Tests
{
    public class PrintTests
    {
        /// <summary>Stampa: frmPrint shows each patient of the list it is given in the report viewer.</summary>
        [Fact]
        public void PrintPreviewShowsEachPatient()
        {
            // Bianchi has a null Ddn and Cellulare, which are expected to show as empty cells.
            var pazienti = new List<Paziente>
            {
                new Paziente { Cognome = "Rossi", Nome = "Mario", Sesso = "M", Ddn = new DateTime(1960, 5, 3, 10, 30, 0), LuogoNascita = "Pavia", Cellulare = "3331234567" },
                new Paziente { Cognome = "Bianchi", Nome = "Anna", Sesso = "F", Ddn = null, LuogoNascita = "Lodi", Cellulare = null },
            };

            using (var form = new frmPrint(pazienti))
            {
                form.Show();
                Application.DoEvents();
                var grid = form.Controls.OfType<CrystalReportViewer>().Single().Controls.OfType<DataGridView>().Single();

                var shown = grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|",
                    new[] { "Cognome", "Nome", "Sesso", "DDN", "LuogoNascita", "Cellulare" }.Select(c => Convert.ToString(r.Cells[c].Value)))).ToList();
                // The DDN cell holds only the date part: 10:30 is dropped, so the expected text is
                // the midnight date in the current culture.
                Assert.Equal(new[] { "Rossi|Mario|M|" + new DateTime(1960, 5, 3) + "|Pavia|3331234567", "Bianchi|Anna|F||Lodi|" }, shown);
            }
        }

        /// <summary>Stampa in the search form before any search shows an empty preview.</summary>
        [Fact]
        public void StampaBeforeAnySearchShowsNoPatients()
        {
            using (var form = new frmRicercaNonArruolati(TestEnv.Settings("etweb"), ArruolamentoTests.Utente(), DateTime.Today))
            {
                form.Show();
                ((Button)form.Controls.Find("btnStampa", true).Single()).PerformClick();
                // The click returns while frmPrint stays open, so the test finds it among the open
                // forms and disposes it at the end.
                using (var print = Application.OpenForms.OfType<frmPrint>().Single())
                {
                    Application.DoEvents();
                    Assert.Empty(print.Controls.OfType<CrystalReportViewer>().Single().Controls.OfType<DataGridView>().Single().Rows);
                }
            }
        }
    }
}
