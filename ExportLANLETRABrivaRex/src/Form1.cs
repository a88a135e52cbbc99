/*
 * A single-button window that runs an external export program and, if it reports success through
 * an INI flag, zips the XML it produced into an archive the user picks. The handler resets the
 * flag in ETCS.ini and deletes any earlier BrivaRex.xml in the startup folder. It then starts
 * ExportDatiLANLETRA.exe with argument 1, blocks until it exits and reads the flag back. Errors
 * are shown in message boxes at each level rather than passed upward.
 */
using System;
using System.Windows.Forms;
using System.IO;


namespace ExportLANLETRABrivaRex
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // doCallExportLANLETRA and zipFileExport catch and show their own errors. This
                // catch is a last net for anything thrown outside their try blocks.
                doCallExportLANLETRA();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

      
        }

        private void doCallExportLANLETRA()
        {
            System.Diagnostics.Process p = null;
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = null;
            string strPathIni;
            string param = "";
            string strDirLocal;
            string strDirWindows;
            string pathFileNameToZip;
            string strPath;
            string zipFileNameToZip;
            try
            {

                strDirLocal = Generale.GetUserProfileDir();
                strDirWindows = Generale.GetWindowsDir();

                // GetUserProfileDir returns an empty string on any failure, and the INI is then
                // looked for in the Windows directory. Impostazioni resolves the same path the
                // same way.
                if (strDirLocal == "")
                    strPathIni = strDirWindows;
                else
                    strPathIni = strDirLocal;

                strPathIni = Path.Combine(strPathIni, "ETCS.ini");

                zipFileNameToZip = "BrivaRex.xml";
              

                strPath = Application.StartupPath;
                pathFileNameToZip = Path.Combine(strPath, zipFileNameToZip);
                // Deleting the previous XML keeps a file left by an earlier run from being zipped
                // if the export writes no new one.
                if(File.Exists(pathFileNameToZip))
                    File.Delete(pathFileNameToZip);



                // The flag is reset to 0 before launching, so a 1 read afterwards cannot be left
                // over from a previous run.
                Generale.ScriviIni("ExportLANLETRA", "EseguitoByCommand", "0", strPathIni);

                param = "1";

                p = new System.Diagnostics.Process();

                /*Creo l'ExportLANLETRA*/
                p.StartInfo.FileName = "ExportDatiLANLETRA.exe";
                p.StartInfo.WorkingDirectory = strPath;
                p.StartInfo.Arguments = param;
                p.StartInfo.UseShellExecute = false;
                p.Start();
                // WaitForExit blocks the UI thread until the export ends. This is needed because
                // the flag and the XML are read right after.
                p.WaitForExit();


                /*lettura dell'ini dal risultato della chiamata*/
                string eseguitoByCommand = Generale.LeggiIni("ExportLANLETRA", "EseguitoByCommand", "0", strPathIni).Trim();

             
                // Any value other than 1 skips the save dialog with no message, including the
                // default 0 returned when the key is missing.
                if (eseguitoByCommand == "1")
                {
                    saveFileDialog1 = new SaveFileDialog();
                    saveFileDialog1.Filter = "ZIP Files|*.zip";
                    saveFileDialog1.DefaultExt = "*.zip";
                    // The suggested name ends in a 12-digit stamp of day, month, four-digit year,
                    // hour and minute. The filter supplies the .zip type.
                    saveFileDialog1.FileName = "BrivaRex-aaaaaa-" + DateTime.Now.ToString("ddMMyyyyHHmm");

                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                    {
                        zipFileExport(zipFileNameToZip, pathFileNameToZip, saveFileDialog1.FileName );
                    }               
                }
               
            }


            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore CallExportLANLETRA", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }            
            finally
            {
                // p is still null if an exception occurs before the Process is created.
                if (p != null) p.Dispose();
            }
        }

   

        /// <summary>
        /// Builds a new archive at pathFileNameZip holding only the exported XML, stored under the
        /// bare name entryFileName rather than its full path. Errors are reported here and not
        /// passed back to the caller.
        /// </summary>
        private void zipFileExport(String entryFileName, String pathFileNameToZip, String pathFileNameZip)
        {
            try 
	        {	
                C1.C1Zip.C1ZipFile zip1 = new C1.C1Zip.C1ZipFile();
                zip1.Create(pathFileNameZip);           
            
                zip1.Entries.Add(pathFileNameToZip, entryFileName);
                zip1.Close();
                MessageBox.Show("finito");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Errore zipFileExport", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}
