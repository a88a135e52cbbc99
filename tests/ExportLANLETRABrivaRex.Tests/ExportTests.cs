using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ExportLANLETRABrivaRex.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Esporta dati, the steps of DoCallExportLANLETRA after the user chose where to save: the
        /// export program runs as the manager starts it, sets the INI flag, and ZipFileExport zips
        /// its BrivaRex.xml as ProgettoRadar-code-timestamp.xml. (Under the test host
        /// Application.StartupPath is the host's folder, so DoCallExportLANLETRA itself cannot run here.)
        /// </summary>
        [Fact]
        public void ExportZipsWhatTheExportProgramWrote()
        {
            var imp = TestEnv.Settings("anydb");
            string ini = Path.Combine(Generale.GetWindowsDir(), "ETCS.ini");
            string programDir = Path.GetDirectoryName(typeof(Generale).Assembly.Location);
            string xml = Path.Combine(programDir, "BrivaRex.xml");
            File.Delete(xml);
            Generale.ScriviIni("ExportLANLETRA", "EseguitoByCommand", "0", ini);

            // Mono finds a program named without a path in the current folder (or on PATH).
            Environment.CurrentDirectory = programDir;
            var p = new Process();
            p.StartInfo.FileName = "ExportDatiLANLETRA.exe";
            p.StartInfo.WorkingDirectory = programDir;
            p.StartInfo.Arguments = "7";
            p.StartInfo.UseShellExecute = false;
            p.Start();
            p.WaitForExit();
            Assert.Equal("1", Generale.LeggiIni("ExportLANLETRA", "EseguitoByCommand", "0", ini).Trim());

            string entry = "ProgettoRadar-R42-" + DateTime.Now.ToString("ddMMyyyyHHmm") + ".xml";
            string zip = Path.Combine(Generale.GetWindowsDir(), "export.zip");
            var zipFileExport = typeof(ExportLANLETRABrivaRexManager).GetMethod("ZipFileExport", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)zipFileExport.Invoke(new ExportLANLETRABrivaRexManager(imp), new object[] { entry, xml, zip }));

            using (var archive = new ZipArchive(File.OpenRead(zip)))
            using (var reader = new StreamReader(archive.Entries.Single().Open()))
            {
                Assert.Equal(entry, archive.Entries[0].FullName);
                string zipped = reader.ReadToEnd();
                Assert.Equal(File.ReadAllText(xml), zipped);
                Assert.Contains("IdCentro=\"7\"", zipped);
            }
        }

        /// <summary>
        /// The search form's deadlines, counted from the confirmation date: past 2 years Esporta dati
        /// and past 6 months Arruola only warn and stop; on the deadline day itself they still ask
        /// whether to go on (answered No here).
        /// </summary>
        [Fact]
        public void ExportAndReEnrolmentStopPastTheirDeadline()
        {
            var imp = TestEnv.Settings("anydb");
            var today = DateTime.Today;
            var cases = new[]
            {
                ("tsmiEsportaDati", today.AddYears(-2).AddDays(-1), "Il termine per l'esportazione dei dati è scaduto."),
                ("tsmiEsportaDati", today.AddYears(-2), "Procedere con l'esportazione dei dati?"),
                ("tsmiArruola", today.AddMonths(-6).AddDays(-1), "Il termine (6 mesi) per rieseguire l'arruolamento dei pazienti è scaduto."),
                ("tsmiArruola", today.AddMonths(-6), "Si vuole procedere ad un nuovo arruolamento dei pazienti?"),
            };
            foreach (var (item, dataConferma, lastLine) in cases)
            {
                using (var form = new frmRicercaNonArruolati(imp, new Login { IdCentro = 7, CodiceRadar = "R42" }, dataConferma))
                {
                    form.Show();
                    var messages = Dialogs.Answer(DialogResult.No, () => form.MainMenuStrip.Items[item].PerformClick());
                    Assert.Single(messages);
                    Assert.EndsWith(lastLine, messages[0]);
                }
            }
        }
    }
}
