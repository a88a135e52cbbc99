/*
 * Wraps a database back end chosen from the settings and exposes what the RADAR export needs:
 * schema checks, login, patient queries, enrolment under the BrivaRex protocol, saved counters and
 * the external export run. Most methods forward to dbInterface and add
 * Impostazioni.ID_PROTOCOLLO_BRIVAREX wherever a protocol is involved. CheckLogin chooses between
 * a password check against the database and an Active Directory check through an external
 * component. DoCallExportLANLETRA runs a separate program, reads its result flag from an ini file,
 * and zips the XML it produced to a place the user picks.
 */
using System;
using System.Collections.Generic;

namespace ExportLANLETRABrivaRex
{
    class ExportLANLETRABrivaRexManager
    {
        /// <summary>
        /// Set only in the constructor. It stays null when TipoDb is neither SQLServer nor Oracle,
        /// and only OpenConnection and CloseConnection check for that.
        /// </summary>
        DB.DbInterface dbInterface;
        internal ExportLANLETRABrivaRexManager(Impostazioni impostazioni)
        {
            switch (impostazioni.TipoDb)
            {
                case Enum.TipoDB.SQLServer:
                    this.dbInterface = new DB.DbSqlServer(impostazioni.ConnectionString);
                    break;
                case Enum.TipoDB.Oracle:
                    this.dbInterface = new DB.DbOracle(impostazioni.ConnectionString);
                    break;
            }
        }

        internal void OpenConnection()
        {
            if (dbInterface != null)
                dbInterface.OpenConnection();
        }

        internal void CloseConnection()
        {
            if (dbInterface != null)
                dbInterface.CloseConnection();
        }

        /// <summary>
        /// Creates missing tables. It returns false with a message in errore at the first failure,
        /// and true when both tables exist or were created. ProtocolloCentroExt is built in three
        /// steps: table, primary key, foreign key. The key steps run only when the table itself was
        /// missing, so the keys of an existing table are not checked.
        /// </summary>
        internal bool CheckAggiornamentoDb(out string errore)
        {
            errore = "";

            bool esito = dbInterface.CheckProtocolliCentriExtExist();
            // 1 - creazione tabella
            if (!esito)
            {
                try
                {
                    dbInterface.ProtocolliCentriCreate();
                }
                catch (Exception ex)
                {
                    errore = "Errore durante la creazione della tabella ProtocolloCentroExt" + Environment.NewLine + ex.Message;
                    return false;                    
                }

                // 2 - creazione PK
                try
                {
                    dbInterface.ProtocolliCentriPKCreate();
                }
                catch (Exception ex)
                {
                    errore = "Errore durante la creazione della chiave primaria per la tabella ProtocolloCentroExt" + Environment.NewLine + ex.Message;
                    // Dropping the half-built table makes the next run find it missing and repeat
                    // all three steps. An exception thrown by the drop itself is not caught here
                    // and leaves the method.
                    dbInterface.ProtocolliCentriDrop();
                    return false;
                }

                // 3 - creazione FK
                try
                {
                    dbInterface.ProtocolliCentriFKCreate();
                }
                catch (Exception ex)
                {
                    errore = "Errore durante la creazione della chiave esterna per la tabella ProtocolloCentroExt" + Environment.NewLine + ex.Message;
                    dbInterface.ProtocolliCentriDrop();
                    return false;
                }
            }

            // Reached only when the first table already existed or was fully built.
            esito = dbInterface.CheckProtocolloRadarCountExist();
            if (!esito)
            {
                try
                {
                    dbInterface.ProtocolloRadarCountCreate();
                }
                catch (Exception ex)
                {
                    errore = "Errore durante la creazione della tabella ProtocolloRadarCount" + Environment.NewLine + ex.Message;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Inserts the BrivaRex protocol row, named RADAR, only when it is absent, so repeated
        /// calls add nothing.
        /// </summary>
        internal void CheckExistProtocolloBrivaRex()
        {
            // protocollo BrivaRex esistente? no ->insert
            bool esito = dbInterface.CheckExistProtocollo(Impostazioni.ID_PROTOCOLLO_BRIVAREX);
            if (!esito)
                dbInterface.InsertProtocollo(Impostazioni.ID_PROTOCOLLO_BRIVAREX, "RADAR");
        }

        /// <summary>
        /// Adds the centre's Radar code column only when CheckCodiceRadar reports it missing.
        /// </summary>
        internal void CheckCampoCodiceRadar()
        {
            bool esito = dbInterface.CheckCodiceRadar();
            if (!esito)
                dbInterface.CampoCentroCodiceRadarCreate();
        }

        internal List<Centro> GetCentri()
        {
            return dbInterface.GetCentri();
        }

        /// <summary>
        /// Returns a Login whose EsitoLogin is "OK" on success or a message otherwise; an empty
        /// user name or password throws instead. A user counts as admin when the trimmed,
        /// lower-cased name is "admin". Admins, and centres with no LDAP string, use the database
        /// check; all other users go through LDAP.
        /// </summary>
        public Login CheckLogin(string userName, string password, int idCentro)
        {
            Login login = null;
            string ldap_str = null;
            bool isAdmin = false;
            
            if (String.IsNullOrEmpty(userName))
                throw new Exception("Specificare l'utente");

            if (String.IsNullOrEmpty(password))
                throw new Exception("Specificare la password");

            isAdmin = "admin".Equals(userName.Trim().ToLower());
            ldap_str = this.dbInterface.GetLDAPString(idCentro);

            if (String.IsNullOrEmpty(ldap_str) || isAdmin)
            {
                // Login classico su DB
                if (isAdmin)
                    login = dbInterface.GetLogin(userName, ScodificaPass(password), null);
                else
                    login = dbInterface.GetLogin(userName, ScodificaPass(password), idCentro);

                // The checks run in order and the first one that fails sets the message: not found
                // (1), encoded password differs ignoring case and outer spaces (2), wrong centre
                // for a non-admin (3), disabled account, and finally expiry.
                if (login == null)
                {
                    login = new Login();
                    login.EsitoLogin = "Login fallito (1)";
                }
                else if (!ScodificaPass(password).Trim().ToLower().Equals(login.Password.Trim().ToLower()))
                {
                    login.EsitoLogin = "Login fallito (2)";
                }
                else if (!isAdmin && idCentro != login.IdCentro)
                {
                    login.EsitoLogin = "Login fallito (3)";
                }
                else if (login.Disabilitato)
                {
                    login.EsitoLogin = "Utente disabilitato";
                }
                else
                {
                    // The password expires on the day three calendar months after the date part of
                    // DataPassword, that day included. A DataPassword set three months and one day
                    // ago therefore gives "Password scaduta".
                    DateTime adesso = DateTime.Today;
                    if (adesso.CompareTo(login.DataPassword.Date.AddMonths(3)) >= 0)
                        login.EsitoLogin = "Password scaduta";
                    else
                        login.EsitoLogin = "OK";
                }
                // Cleared on every database outcome, so the caller never receives the stored
                // encoded password.
                login.Password = String.Empty;
            }
            else
            {
                login = new Login();
                CymeDor.CymeDor ldap = new CymeDor.CymeDor();
                // The component receives user, password and LDAP string as one '~'-separated
                // value, in that order.
                ldap_str = userName + "~" + password + "~" + ldap_str;
                string ret = ldap.LoginLDAP(ldap_str);
                if (ret == null || ret.Trim().Equals(String.Empty))
                {
                    login.EsitoLogin = "Si è verificato un problema con il collegamento ad Active Directory";
                    return login;
                }

                // Split always yields at least one element, so retSplit[0] always exists; the
                // reply's first field decides whether the login succeeded.
                string[] retSplit = ret.Split('|');
                if (retSplit[0].Equals("OK"))
                {
                    // Once LDAP accepts the user, the account is loaded by name and centre only,
                    // with no password comparison.
                    login = dbInterface.GetLogin(userName, idCentro);
                    if (login != null)
                    {
                        login.EsitoLogin = "OK";
                        login.Password = String.Empty;
                    }
                    else
                    {
                        login = new Login();
                        login.EsitoLogin = "Si è verificato un errore nel recupero delle credenziali.";
                    }
                }
                else
                {
                    // On refusal the third '|' field is shown if present, otherwise the first. For
                    // "KO|x|Utente bloccato" the message is "Utente bloccato".
                    if (retSplit.Length > 2)
                        login.EsitoLogin = retSplit[2];
                    else
                        login.EsitoLogin = retSplit[0];
                }
            }

            return login;
        }

        /// <summary>
        /// Encodes a password for comparison with the stored one. It trims and upper-cases the
        /// input, then shifts each character code by 5 plus its 1-based position, and replaces any
        /// result outside 1..255 with 42. For "ab", "AB" gives 65+5+1=71 and 66+5+2=73, which is
        /// "GI". A password made only of spaces becomes an empty string.
        /// </summary>
        private string ScodificaPass(string psw)
        {
            string ms_password = psw.Trim().ToUpper();
            int ilen = ms_password.Length;
            string cTmp = "";
            char c;
            string ms_tmppass = "";
            int nChiave, iDiff;

            for (int i = 1; i < ilen + 1; i++)
            {
                // Each pass takes the first remaining character and shortens the working string by
                // one, so after i passes ilen-i characters remain.
                cTmp = ms_password.Substring(0, 1);
                c = cTmp[0];
                iDiff = ilen - i;
                ms_password = ms_password.Substring(1, iDiff);
                nChiave = System.Convert.ToInt32(c) + 5 + i;
                if (nChiave < 1 || nChiave > 255)
                    nChiave = 42;
                c = System.Convert.ToChar(nChiave);
                ms_tmppass += c;
            }

            return ms_tmppass;
        }

        /// <summary>
        /// This and the next two methods pair the centre with the fixed BrivaRex protocol id.
        /// </summary>
        internal DateTime? GetDataConferma(int idCentro)
        {
            return dbInterface.GetDataConferma(idCentro, Impostazioni.ID_PROTOCOLLO_BRIVAREX);
        }

        internal int InsertDataConferma(int idCentro)
        {
            return dbInterface.InsertDataConferma(idCentro, Impostazioni.ID_PROTOCOLLO_BRIVAREX);
        }

        internal int UpdateDataConferma(int idCentro)
        {
            return dbInterface.UpdateDataConferma(idCentro, Impostazioni.ID_PROTOCOLLO_BRIVAREX);
        }

        internal List<Paziente> GetPazienti(int idCentro)
        {
            return dbInterface.GetPazienti(idCentro);
        }

        internal int? GetUltimoTipoDiab(int idAna)
        {
            return dbInterface.GetUltimoTipoDiab(idAna);
        }

        internal Esame GetUltimoHbA1c(int idAna)
        {
            return dbInterface.GetUltimoHbA1c(idAna);
        }

        internal Esame GetUltimoEsame(int idAna, int idValore)
        {
            return dbInterface.GetUltimoEsame(idAna, idValore);
        }

        internal Esame GetUltimoEgfr(int idAna)
        {
            return dbInterface.GetUltimoEgfr(idAna);
        }

        internal bool CheckSchedeCodificheDati(int idAna)
        {
            return dbInterface.CheckSchedeCodificheDati(idAna);
        }

        internal bool CheckFarmaciDatiDescr(int idAna, DateTime dataDa, DateTime dataA)
        {
            return dbInterface.CheckFarmaciDatiDescr(idAna, dataDa, dataA);
        }

        internal void ArruolaPaziente(Paziente paz, int idLogin)
        {
            // The delete for the same patient and protocol runs before the insert, so a repeated
            // enrolment replaces what the delete removes instead of adding to it. idLogin goes
            // only to the insert.
            dbInterface.DeleteProtocolliDati(paz.IdAna, Impostazioni.ID_PROTOCOLLO_BRIVAREX);
            dbInterface.InsertProtocolliDati(paz.IdAna, idLogin, Impostazioni.ID_PROTOCOLLO_BRIVAREX);
        }

        internal void ResetProtocolliDati(int idCentro)
        {
            // Clears the BrivaRex enrolment data for a whole centre at once.
            dbInterface.DeleteProtocolliDatiPerCentro(Impostazioni.ID_PROTOCOLLO_BRIVAREX, idCentro);
        }

        internal List<Paziente> GetPazientiArruolati(int idCentro, string cognome, string nome, string sesso)
        {
            return dbInterface.GetPazientiArruolati(idCentro, cognome, nome, sesso, Impostazioni.ID_PROTOCOLLO_BRIVAREX);
        }

        /// <summary>
        /// Runs ExportDatiLANLETRA.exe for the centre and, if it reports success, asks where to
        /// save and zips its BrivaRex.xml output. Returns true only when the zip was written.
        /// Errors are shown in a message box and return false, and cancelling the save dialog also
        /// returns false.
        /// </summary>
        internal bool DoCallExportLANLETRA(int idCentro, string codiceLANLETRA)
        {
            System.Diagnostics.Process p = null;
            string startupPath, arguments;
            string strPathIni = "";
            string pathFileName, winDir, userProfileDir;
            string zipFileName;
            System.Windows.Forms.SaveFileDialog sf = null;
            bool esito = false;

            try
            {
                userProfileDir = Generale.GetUserProfileDir();
                winDir = Generale.GetWindowsDir();

                // ETCS.ini is kept in the user profile directory, or in the Windows directory when
                // the profile path is empty.
                if (userProfileDir == "")
                    strPathIni = winDir;
                else
                    strPathIni = userProfileDir;

                strPathIni = System.IO.Path.Combine(strPathIni, "ETCS.ini");
                zipFileName = "BrivaRex.xml";
                startupPath = System.Windows.Forms.Application.StartupPath;
                pathFileName = System.IO.Path.Combine(startupPath, zipFileName);

                // Deleting an earlier BrivaRex.xml stops a stale file from being zipped if the new
                // run produces none.
                if (System.IO.File.Exists(pathFileName))
                    System.IO.File.Delete(pathFileName);

                // Resetting the flag to 0 before launch means a 1 read afterwards was written
                // during this run.
                Generale.ScriviIni("ExportLANLETRA", "EseguitoByCommand", "0", strPathIni);

                arguments = idCentro.ToString();
                p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "ExportDatiLANLETRA.exe";
                p.StartInfo.WorkingDirectory = startupPath;
                // The centre id is the only argument passed to the external program.
                p.StartInfo.Arguments = arguments;
                p.StartInfo.UseShellExecute = false;

                p.Start();
                // Blocks the calling thread until the external program exits.
                p.WaitForExit();

                string eseguitoByCommand = Generale.LeggiIni("ExportLANLETRA", "EseguitoByCommand", "0", strPathIni).Trim();
                if (eseguitoByCommand == "1")
                {
                    // chiedo dove voglio salvare il file
                    string timeStamp = "ProgettoRadar-" + codiceLANLETRA + "-" + DateTime.Now.ToString("ddMMyyyyHHmm");
                    sf = new System.Windows.Forms.SaveFileDialog();
                    sf.Filter = "ZIP Files|*.zip";
                    sf.DefaultExt = "*.zip";
                    sf.FileName = timeStamp;
                    if (sf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Inside the zip the XML is stored under this same stem plus .xml, not as
                        // BrivaRex.xml.
                        timeStamp = timeStamp + ".xml";
                        esito = ZipFileExport(timeStamp, pathFileName, sf.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), "Errore doCallExportLANLETRA", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                // Disposed whether the run finished normally or threw.
                if (p != null) p.Dispose();
            }

            if (esito)
                System.Windows.Forms.MessageBox.Show("Procedura terminata.", "Attenzione", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

            return esito;
        }

        /// <summary>
        /// Creates the zip at pathFileNameZip with one entry: the file at pathFileNameToZip, stored
        /// as entryFileName. Any error is shown in a message box and returns false.
        /// </summary>
        private bool ZipFileExport(String entryFileName, String pathFileNameToZip, String pathFileNameZip)
        {
            try
            {
                C1.C1Zip.C1ZipFile zip = new C1.C1Zip.C1ZipFile();
                zip.Create(pathFileNameZip);
                zip.Entries.Add(pathFileNameToZip, entryFileName);
                zip.Close();
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), "Errore zipFileExport", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// This method and the next two save, delete and read the Contatore counts kept for a
        /// centre.
        /// </summary>
        internal void InsertProtocolloRadarCount(Contatore contatore)
        {
            dbInterface.InsertProtocolloRadarCount(contatore);
        }

        internal void DeleteProtocolloRadarCount(int idCentro)
        {
            dbInterface.DeleteProtocolloRadarCount(idCentro);
        }

        internal Contatore GetProtocolloRadarCount(int idCentro)
        {
            return dbInterface.GetProtocolloRadarCount(idCentro);
        }

        internal int UpdateCodiceRadar(string codiceRadar, int idCentro)
        {
            return dbInterface.UpdateCodiceRadar(codiceRadar, idCentro);
        }

        /// <summary>
        /// Builds a code from the 15-character local timestamp yyMMddHHmmssfff, then c, then the
        /// centre id. For c 'R' and centre 12 the code ends in R12. Two calls in the same
        /// millisecond with the same c and centre give the same code.
        /// </summary>
        internal string GenerateCodiceRadar(char c, int idCentro)
        {
            return DateTime.Now.ToString("yyMMddHHmmssfff") + c + idCentro.ToString();
        }
    }
}
