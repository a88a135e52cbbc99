/*
 * Authenticates a user against Active Directory or a generic LDAP server from one '~'-separated
 * parameter string, and answers with a text line that starts with OK or KO. Each public Login
 * method stores the login and password, then DecodificaParametri splits the server block into
 * instance properties that the private Do* helpers read, so one instance holds the state of its
 * latest call. Failures come back either as negative exit codes or as exceptions. ProcessLdapError
 * builds those exceptions from directory error codes and tags them with an exit code in
 * Exception.Data, which LoginLDAPPlus reads back. LoginLDAPPlus also reads profile attributes into
 * the ldap_ fields and appends them to its OK answer.
 */
using System;
using System.Linq;
using System.Text;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Security.Authentication;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;
using System.Text.RegularExpressions;

namespace CymeDor
{
    public class CymeDor
    {
        /// <summary>
        /// Holds the attribute names requested from the directory, the keys of the LoginLDAPPlus OK
        /// answer, and the negative exit codes that appear as the second field of a KO answer.
        /// </summary>
        private static class Constants
        {
            public const string LDAP_ATTR_CN = "cn";
            public const string LDAP_ATTR_USERNAME = "sAMAccountName";
            public const string LDAP_ATTR_NOME = "givenName";
            public const string LDAP_ATTR_COGNOME = "sn";
            public const string LDAP_ATTR_FULLNAME = "displayName";
            public const string LDAP_ATTR_CODFISC = "extensionAttribute3";
            public const string LDAP_ATTR_ALBO = "extensionAttribute1";
            public const string LDAP_ATTR_EMAIL = "mail";
            public const string LDAP_ATTR_E0 = "extensionAttribute2";
            public const string LDAP_ATTR_UAC = "userAccountControl";
            public const string LDAP_ATTR_MEMBEROF = "memberOf";

            public const string OUT_PAR_NOME = "NOME";
            public const string OUT_PAR_COGNOME = "COGNOME";
            public const string OUT_PAR_FULLNAME = "FULLNAME";
            public const string OUT_PAR_CF = "CF";
            public const string OUT_PAR_EMAIL = "EMAIL";
            public const string OUT_PAR_PROFILO = "PROFILO";

            /// <summary>
            /// ProcessLdapError stores an exit code in Exception.Data under this key; LoginLDAPPlus
            /// reads it back and falls back to EXITCODE_GENERICKO when it is absent.
            /// </summary>
            public const string EXCEPTION_EXCODE = "EXCODE";
            public const int EXITCODE_ADSERVERKO = -10;
            public const int EXITCODE_ADGROUPKO = -11;
            public const int EXITCODE_ADLOGINKO = -12;
            public const int EXITCODE_ADCHANGEPASS = -13;
            public const int EXITCODE_ADUSERSUSPENDED = -14;
            public const int EXITCODE_ADUSEREXPIRED = -15;
            public const int EXITCODE_ADPASSEXPIRED = -16;
            public const int EXITCODE_ADINVALIDPASS = -20;
            public const int EXITCODE_ADPROFILEKO = -21;
            public const int EXITCODE_ADCREDENTIALKO = -99;
            public const int EXITCODE_GENERICKO = -100;
        }

        #region [Private]
        /// <summary>
        /// Positions in the '~'-separated string given to the Login methods: login, password, then
        /// the whole '|'-separated server block, as in "user~pwd~srv1|srv2|dom|OU=Users,DC=x".
        /// </summary>
        private const int LOGIN = 0;
        private const int PASSWORD = 1;
        private const int PARAMETRI_AD = 2;
        /// <summary>
        /// Positions inside the server block split by DecodificaParametri;
        /// "srv1|srv2|dom|OU=Users,DC=x|Grp|OU=Prof,DC=x|CN=A^CN=B" fills every slot from SERVER to
        /// PROFILI.
        /// </summary>
        private const int SERVER = 0;
        private const int SERVER_BCK = 1;
        private const int DOMAIN = 2;
        private const int CONTAINER = 3;
        private const int GRUPPO = 4;
        private const int GRUPPOPROFILO = 5;
        private const int PROFILI = 6;
        /// <summary>
        /// Compared against COMException.ErrorCode after the DirectoryEntry binds; a match becomes
        /// EXITCODE_ADSERVERKO instead of being treated as a credential failure.
        /// </summary>
        private const int SERVER_NON_OPERATIVO = -2147016646;
        /// <summary>
        /// Options for every PrincipalContext that DoLoginLDAP and CheckIsLoginMemberOf open with
        /// the user's own credentials.
        /// </summary>
        private const ContextOptions LDAPBindingOptions =
                      ContextOptions.Negotiate |
                      ContextOptions.Signing |
                      ContextOptions.Sealing;
        /// <summary>
        /// Days after LastPasswordSet after which DoLoginLDAP reports the password as expired; the
        /// value is fixed here and not read from the directory.
        /// </summary>
        private const int LDAPMaxPwdAge = 90;

        /// <summary>
        /// Directory and logon error codes matched in ProcessLdapError, Validate and LogonUserCl;
        /// DoLoginLDAPPlus parses the same codes in hex from the server's extended error message.
        /// </summary>
        public enum LDAPErrors
        {
            ERROR_INVALID_PASSWORD = 0x56,
            ERROR_PASSWORD_RESTRICTION = 0x52D,
            ERROR_USER_NOT_FOUND = 0x525,
            ERROR_LOGON_FAILURE = 0x52e,
            ERROR_ACCOUNT_RESTRICTION = 0x52f,
            ERROR_INVALID_LOGON_HOURS = 0x530,
            ERROR_INVALID_WORKSTATION = 0x531,
            ERROR_PASSWORD_EXPIRED = 0x532,
            ERROR_ACCOUNT_DISABLED = 0x533,
            ERROR_ACCOUNT_EXPIRED = 0x701,
            ERROR_PASSWORD_MUST_CHANGE = 0x773,
            ERROR_ACCOUNT_LOCKED_OUT = 0x775,
            ERROR_ENTRY_EXISTS = 0x2071,
        }
        /// <summary>
        /// Each Login method overwrites Login and Password. DecodificaParametri sets only the
        /// settings present in its string, so a shorter string leaves values from an earlier call
        /// on the same instance in place.
        /// </summary>
        private string Login { get; set; }

        private string Password { get; set; }

        private string Server { get; set; }

        private string ServerBck { get; set; }

        private string Domain { get; set; }

        private string Container { get; set; }

        private string Gruppo { get; set; }

        private string GruppoProfilo { get; set; }

        /// <summary>
        /// Profile values filled by DoLoginLDAPPlus and returned by LoginLDAPPlus; they start empty
        /// and are reset at the start of every DoLoginLDAPPlus call.
        /// </summary>
        string ldap_nome { get; set; }
        string ldap_cognome { get; set; }
        string ldap_fullname { get; set; }
        string ldap_codicefiscale { get; set; }
        string ldap_email { get; set; }
        string ldap_profile { get; set; }

        /// <summary>
        /// Profile names from the seventh server-block slot; DoLoginLDAPPlus joins each one with
        /// GruppoProfilo and compares the result with the user's memberOf values.
        /// </summary>
        string[] Profili;


        #endregion

        #region [Constructors]
        /// <summary>
        /// Starts the profile fields as empty strings so that LoginLDAPPlus never formats nulls;
        /// the connection settings stay null until DecodificaParametri runs.
        /// </summary>
        public CymeDor()
        {
            ldap_nome = "";
            ldap_cognome = "";
            ldap_fullname = "";
            ldap_codicefiscale = "";
            ldap_email = "";
            ldap_profile = "";
        }
        #endregion

        #region [Methods Base]
        /// <summary>
        /// Checks credentials and the optional group membership, and answers "OK" or
        /// "KO|code|message"; it expects "login~password~serverBlock".
        /// </summary>
        public string LoginLDAP(string parametri)
        {
            // esco con errore se stringa dei parametri è vuota
            if (string.IsNullOrEmpty(parametri))
                return string.Format("KO|-1|Lista parametri non valida");
            // estraggo in un array tutti i parametri passati su stringa
            // se ci sono parametri NULL o errati segnalo un errore formattato
            // altrimenti li salvo in delle private (login e password)
            string[] arrPar = parametri.Split(new char[] { '~' });
            // Split always returns at least one element, so index 0 is safe; an empty login such
            // as "~pwd~..." gives KO|-2.
            if (string.IsNullOrEmpty(arrPar[LOGIN]))
                return string.Format("KO|-2|Login non specificato");
            Login = arrPar[LOGIN];
            // The length check guards the index: "user" alone gives a one-element array and KO|-3
            // instead of an index error.
            if (arrPar.Length <= PASSWORD || string.IsNullOrEmpty(arrPar[PASSWORD]))
                return string.Format("KO|-3|Password non specificata");
            Password = arrPar[PASSWORD];

            // decodifico la stringa con i parametri per il server AD
            // mi accerto che i paramteri passati siano almeno
            // server, domain, container
            try
            {
                // With only "user~pwd" the lookup at index 2 throws inside this try and is
                // reported by the generic catch as KO|-100.
                DecodificaParametri(arrPar[PARAMETRI_AD]);
            }
            catch (ArgumentNullException ane)
            {
                // ArgumentNullException derives from ArgumentException, so this catch must stay
                // first for an empty server block to report -4 rather than -5. DecodificaParametri
                // passes its text as the parameter name, so that text appears inside the
                // framework's standard null-argument message.
                return string.Format("KO|-4|{0}", ane.Message);
            }
            catch (ArgumentException ae)
            {
                return string.Format("KO|-5|{0}", ae.Message);
            }
            catch (Exception ex)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_GENERICKO, ex.Message);
            }

            // provo login su LDAP usando le informazioni ritornate
            int exitcode = 0;
            try
            {
                // DoLoginLDAP either returns a code or lets an exception escape; credential
                // exceptions map to -99 and any other exception to -100.
                exitcode = DoLoginLDAP();
            }
            catch (InvalidCredentialException ice)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_ADCREDENTIALKO, ice.Message);
            }
            catch (AuthenticationException ae)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_ADCREDENTIALKO, ae.Message);
            }
            catch (Exception ex)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_GENERICKO, ex.Message);
            }

            // controllo se exitcode è negativo
            // se si ritorno una stringa con codice e descrizione dell'errore
            // altrimenti ritorno stringa ok
            if (exitcode < 0)
            {
                // Every negative code that DoLoginLDAP and DoLoginLDAPWithCN can return has a case
                // here; the success value 1 skips the switch and ends in "OK".
                switch (exitcode)
                {
                    case Constants.EXITCODE_ADSERVERKO:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Server AD errato o non funzionante");
                    case Constants.EXITCODE_ADGROUPKO:
                        // The message quotes the configured group, e.g. KO|-11|L'utente non
                        // appartiene al gruppo AD 'Grp'.
                        return string.Format("KO|{0}|{1} '{2}'", exitcode.ToString(), "L'utente non appartiene al gruppo AD", Gruppo);
                    case Constants.EXITCODE_ADLOGINKO:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Login non trovato");
                    case Constants.EXITCODE_ADCHANGEPASS:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "L'utente deve cambiare la password");
                    case Constants.EXITCODE_ADUSERSUSPENDED:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Utente disabilitato");
                    case Constants.EXITCODE_ADUSEREXPIRED:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Login scaduto");
                    case Constants.EXITCODE_ADPASSEXPIRED:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Password scaduta");
                    case Constants.EXITCODE_ADINVALIDPASS:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Password non valida");
                }
            }

            // ritorno completato con successo
            return "OK";

        }
        /// <summary>
        /// Takes the same input and runs the same validation as LoginLDAP, but authenticates
        /// through DoLoginLDAPPlus and on success returns the profile as
        /// "OK|NOME^..|COGNOME^..|FULLNAME^..|CF^..|EMAIL^..|PROFILO^..|".
        /// </summary>
        public string LoginLDAPPlus(string parametri)
        {
            // esco con errore se stringa dei parametri è vuota
            if (string.IsNullOrEmpty(parametri))
                return string.Format("KO|-1|Lista parametri non valida");
            // estraggo in un array tutti i parametri passati su stringa
            // se ci sono parametri NULL o errati segnalo un errore formattato
            // altrimenti li salvo in delle private (login e password)
            string[] arrPar = parametri.Split(new char[] { '~' });
            if (string.IsNullOrEmpty(arrPar[LOGIN]))
                return string.Format("KO|-2|Login non specificato");
            Login = arrPar[LOGIN];
            if (arrPar.Length <= PASSWORD || string.IsNullOrEmpty(arrPar[PASSWORD]))
                return string.Format("KO|-3|Password non specificata");
            Password = arrPar[PASSWORD];

            // decodifico la stringa con i parametri per il server AD
            // mi accerto che i paramteri passati siano almeno
            // server, domain, container
            try
            {
                DecodificaParametri(arrPar[PARAMETRI_AD]);
            }
            catch (ArgumentNullException ane)
            {
                return string.Format("KO|-4|{0}", ane.Message);
            }
            catch (ArgumentException ae)
            {
                return string.Format("KO|-5|{0}", ae.Message);
            }
            catch (Exception ex)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_GENERICKO, ex.Message);
            }

            // provo login su LDAP usando le informazioni ritornate
            int exitcode = 0;
            try
            {
                exitcode = DoLoginLDAPPlus();
            }
            catch (InvalidCredentialException ice)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_ADCREDENTIALKO, ice.Message);
            }
            catch (AuthenticationException ae)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_ADCREDENTIALKO, ae.Message);
            }
            catch (Exception ex)
            {
                // Exceptions from ProcessLdapError carry their exit code in Data. A disabled
                // account raises "Account sospeso" tagged -14 and gives KO|-14|Account sospeso; an
                // untagged one such as "Account bloccato" gives KO|-100.
                int cerr = Constants.EXITCODE_GENERICKO;
                if (ex.Data.Count > 0 && ex.Data.Contains(Constants.EXCEPTION_EXCODE))
                    cerr = (int)ex.Data[Constants.EXCEPTION_EXCODE];
                return string.Format("KO|{0}|{1}", cerr, ex.Message);
            }

            // controllo se exitcode è negativo
            // se si ritorno una stringa con codice e descrizione dell'errore
            // altrimenti ritorno stringa ok
            if (exitcode < 0)
            {
                // Only returned codes reach this switch: -10 for a down server, -21 when no
                // profile matched and -1 when the bind failed without a known code. The -1 case,
                // and any other value, get the generic message.
                switch (exitcode)
                {
                    case Constants.EXITCODE_ADSERVERKO:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Server AD errato o non funzionante");
                    case Constants.EXITCODE_ADGROUPKO:
                        return string.Format("KO|{0}|{1} '{2}'", exitcode.ToString(), "L'utente non appartiene al gruppo AD", Gruppo);
                    case Constants.EXITCODE_ADPROFILEKO:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "L'utente non è abilitato ad utilizzare MyStar Connect, profilo non valido");
                    default:
                        return string.Format("KO|{0}|{1}", exitcode.ToString(), "Errore generico autenticazione");
                }
            }

            // ritorno informazioni di profilo
            return string.Format("OK|{0}^{1}|{2}^{3}|{4}^{5}|{6}^{7}|{8}^{9}|{10}^{11}|",
                CymeDor.Constants.OUT_PAR_NOME, ldap_nome,
                CymeDor.Constants.OUT_PAR_COGNOME, ldap_cognome,
                CymeDor.Constants.OUT_PAR_FULLNAME, ldap_fullname,
                CymeDor.Constants.OUT_PAR_CF, ldap_codicefiscale,
                CymeDor.Constants.OUT_PAR_EMAIL, ldap_email,
                CymeDor.Constants.OUT_PAR_PROFILO, ldap_profile);
        }
        /// <summary>
        /// Authenticates against a generic LDAP server with a simple bind as
        /// "Uid=&lt;login&gt;,&lt;Container&gt;" through LDAPHelper, and tries the backup server
        /// when the primary reports itself down; it answers OK or KO|-100|message.
        /// </summary>
        public string LoginOpenLDAP(string parametri)
        {
            // esco con errore se stringa dei parametri è vuota
            if (string.IsNullOrEmpty(parametri))
                return string.Format("KO|-1|Lista parametri non valida");
            // estraggo in un array tutti i parametri passati su stringa
            // se ci sono parametri NULL o errati segnalo un errore formattato
            // altrimenti li salvo in delle private (login e password)
            string[] arrPar = parametri.Split(new char[] { '~' });
            if (string.IsNullOrEmpty(arrPar[LOGIN]))
                return string.Format("KO|-2|Login non specificato");
            Login = arrPar[LOGIN];
            if (arrPar.Length <= PASSWORD || string.IsNullOrEmpty(arrPar[PASSWORD]))
                return string.Format("KO|-3|Password non specificata");
            Password = arrPar[PASSWORD];

            // decodifico la stringa con i parametri per il server AD
            // mi accerto che i paramteri passati siano almeno
            // server, domain, container
            try
            {
                DecodificaParametri(arrPar[PARAMETRI_AD]);
            }
            catch (ArgumentNullException ane)
            {
                return string.Format("KO|-4|{0}", ane.Message);
            }
            catch (ArgumentException ae)
            {
                return string.Format("KO|-5|{0}", ae.Message);
            }
            catch (Exception ex)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_GENERICKO, ex.Message);
            }

            try
            {
                // Escaping keeps characters such as ',' or '=' inside the Uid value: "a,b" with
                // Container "ou=people,dc=x" gives "Uid=a\,b,ou=people,dc=x".
                string dn = $"Uid={EscapeLdapDnValue(Login)},{Container}";

                // Server may carry a port as "host:port"; Server is overwritten with the host part
                // alone, and port stays 0 when none is given.
                string[] srvAndPort = Server.Split(new char[] { ':' });
                Server = srvAndPort[0];
                int port = 0;
                if (srvAndPort.Length > 1)
                    port = Int32.Parse(srvAndPort[1]);
                LDAPHelper ldap = new LDAPHelper(Server, port, AuthType.Basic, dn, Password);
                int exitcode = ldap.Connect();
                // Connect returns -10, the same value as EXITCODE_ADSERVERKO, only when the server
                // cannot be reached; other bind errors throw and end in the catch below.
                if (exitcode == Constants.EXITCODE_ADSERVERKO)
                {
                    // The port is replaced only when the backup string has one, so primary "a:636"
                    // with backup "b" tries host b on port 636.
                    srvAndPort = ServerBck.Split(new char[] { ':' });
                    Server = srvAndPort[0];
                    if (srvAndPort.Length > 1)
                        port = Int32.Parse(srvAndPort[1]);
                    ldap = new LDAPHelper(Server, port, AuthType.Basic, dn, Password);
                    exitcode = ldap.Connect();
                }

                // Connect returns 1 on success, so this KO is reached only when both servers
                // returned -10.
                if (exitcode > 0)
                    return "OK";
                else
                    return string.Format("KO|{0}|{1}", Constants.EXITCODE_GENERICKO, "Generic error");
            }
            catch (Exception ex)
            {
                return string.Format("KO|{0}|{1}", Constants.EXITCODE_GENERICKO, ex.Message);
            }
        }
        /// <summary>
        /// Splits the '|'-separated server block into the instance settings. Server is required,
        /// Container must be non-empty when its slot is present, and every later slot is optional.
        /// </summary>
        private void DecodificaParametri(string parametri)
        {
            // se la lista dei parametri è NULL esco
            if (string.IsNullOrEmpty(parametri))
                throw new ArgumentNullException("Lista parametri AD non valida. Controllare in Impostazioni Moduli");

            // estraggo in un array tutti i parametri passati su stringa
            // se ci sono parametri NULL o errati segnalo un errore formattato
            // altrimenti li salvo in delle private
            string[] arrPar = parametri.Split(new char[] { '|' });
            if (arrPar == null)
                throw new ArgumentNullException("Lista parametri non valida. Controllare in Impostazioni Moduli");

            // Split always returns at least one element, so index 0 is safe; an empty first slot,
            // as in "|srv2", fails here with KO|-5.
            if (string.IsNullOrEmpty(arrPar[SERVER]))
                throw new ArgumentException("Server AD non specificato", "Server");
            Server = arrPar[SERVER];

            if (arrPar.Length >= 2)
                ServerBck = arrPar[SERVER_BCK];

            if (arrPar.Length >= 3)
                Domain = arrPar[DOMAIN];

            if (arrPar.Length >= 4)
            {
                // A container slot that is present but empty is rejected; a missing slot leaves
                // Container as it was.
                if (string.IsNullOrEmpty(arrPar[CONTAINER]))
                    throw new ArgumentException("Container AD non specificato", "Container");
                Container = arrPar[CONTAINER];
            }

            if (arrPar.Length >= 5)
                Gruppo = arrPar[GRUPPO];

            if (arrPar.Length >= 6)
                GruppoProfilo = arrPar[GRUPPOPROFILO];

            // Names are split on '^' and empty entries are kept, so "A^^B" gives three items and
            // DoLoginLDAPPlus skips the empty one. Without this slot Profili becomes empty instead
            // of keeping an earlier value.
            if (arrPar.Length >= 7)
                Profili = arrPar[PROFILI].Split(new char[] { '^' }, StringSplitOptions.None);
            else
                Profili = new string[] { };
        }
        #endregion

        #region MetodiNew
        /// <param name="PwString"> Password in String format</param>
        /// <returns>password in SecureString format</returns>
        public static SecureString ToSecureString(string PwString)
        {
            // Copies the string into a SecureString one character at a time, so a null PwString
            // throws NullReferenceException here; the result is handed back through
            // ProcessStartInfo.Password.
            char[] PwChars = PwString.ToCharArray();
            SecureString sec_pwd = new SecureString();

            foreach (char c in PwChars)
                sec_pwd.AppendChar(c);

            ProcessStartInfo pInfo = new ProcessStartInfo();
            pInfo.Password = sec_pwd;

            return pInfo.Password;
        }

        /// <summary>
        /// Checks credentials by starting a process under the given account and reading the
        /// Win32Exception from the start. A logon failure returns false and native code 0x02
        /// returns true. Any other code goes to ProcessLdapError, which always throws, and a
        /// process that actually starts leads to false.
        /// </summary>
        public static bool Validate(string domain, string username, string password)
        {
            try
            {
                //start the process
                Process pr = new Process();
                // UseShellExecute must be false for UserName, Domain and Password to take effect
                // when the process starts.
                pr.StartInfo = new ProcessStartInfo
                {
                    FileName = "no_matter.xyz",
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    LoadUserProfile = true,
                    Domain = string.IsNullOrEmpty(domain) ? "" : domain,
                    UserName = username,
                    Password = ToSecureString(password)
                };
                pr.Start();
                pr.WaitForExit();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                if (ex.NativeErrorCode == (int)LDAPErrors.ERROR_LOGON_FAILURE)
                    return false;
                if (ex.NativeErrorCode == 0x02)
                    return true;

                // ProcessLdapError throws in every branch, so any other native code ends Validate
                // with an exception instead of a return value.
                ProcessLdapError(ex.NativeErrorCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        /// <summary>
        /// Checks in three stages. First a DirectoryEntry bind at Server/Container. If that fails
        /// for any reason other than a down server, the account is inspected through
        /// PrincipalContext, and then the bind is retried at the user's distinguished name.
        /// </summary>
        private int DoLoginLDAP()
        {
            bool bLogined = false;
            string subPath = null;
            if (!string.IsNullOrEmpty(Container))
                subPath = string.Format("/{0}", Container);
            try
            {
                // se non ho specificato un container cerco su tutto il ROOT di LDAP
                using (DirectoryEntry directoryEntry = new DirectoryEntry())
                {
                    string connPath = string.Format("LDAP://{0}{1}", Server, subPath);
                    directoryEntry.Username = Login;
                    directoryEntry.Password = Password;
                    directoryEntry.Path = connPath;

                    //forcing the NativeObject to exercise so that it checks the credentials.
                    //If bad username/password, it will throw a COMException saying unknown username or bad password.
                    object tmp = directoryEntry.NativeObject;
                    // Reached only when reading NativeObject did not throw, that is, when the bind
                    // with Login and Password succeeded.
                    bLogined = true;
                }
            }
            catch (COMException comEx)
            {
                // Any other COMException, such as bad credentials, is swallowed and leaves
                // bLogined false, which sends control to the PrincipalContext branch; exceptions
                // of other types propagate to LoginLDAP.
                if (comEx.ErrorCode == SERVER_NON_OPERATIVO)
                    return Constants.EXITCODE_ADSERVERKO;
            }

            if (bLogined)
            {
                // controllo se specificato un gruppo 
                // controllo che l'utente appartenga a quel gruppo
                // se si = ok altrimenti esco con errore
                if (!string.IsNullOrEmpty(Gruppo) && !CheckIsLoginMemberOf())
                    return Constants.EXITCODE_ADGROUPKO;

                // se arrivo qui va tutto OK
                return 1;
            }
            else
            {
                // Active Directory + PrincipalContext approach
                using (var contextClient = new PrincipalContext(ContextType.Domain, Server, Container, LDAPBindingOptions, Login, Password))
                {
                    // The Principal found here is disposed in the finally below on every return
                    // path, including the DoLoginLDAPWithCN result.
                    var obj = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(contextClient, Login);

                    // The checks run in this order and the first match wins: not found -12,
                    // password never set and allowed to expire -13, disabled -14, account expired
                    // -15, password older than LDAPMaxPwdAge -16. A disabled account that never
                    // set a password therefore reports -13.
                    try
                    {
                        // Se l'user non viene trovato, esco
                        if (obj == null)
                            return Constants.EXITCODE_ADLOGINKO;

                        // Verifico se l'utente deve cambiare la password
                        if (!obj.LastPasswordSet.HasValue && !obj.PasswordNeverExpires)
                            return Constants.EXITCODE_ADCHANGEPASS;

                        // Verifico se l'utente è sospeso
                        if (obj.Enabled.HasValue && !obj.Enabled.Value)
                            return Constants.EXITCODE_ADUSERSUSPENDED;

                        // Verifico se l'utente è scaduto
                        if (obj.AccountExpirationDate != null && (obj.AccountExpirationDate.Value.CompareTo(System.DateTime.Now) < 0))
                            return Constants.EXITCODE_ADUSEREXPIRED;

                        // Verifico se la password è scaduta
                        if (obj.LastPasswordSet != null)
                        {
                            // For a password set 100 days ago the deadline passed 10 days ago and
                            // the check returns -16; at 89 days it passes on to the DN bind.
                            DateTime passData = obj.LastPasswordSet.Value.AddDays(LDAPMaxPwdAge);
                            if (passData.CompareTo(System.DateTime.Now) < 0)
                                return Constants.EXITCODE_ADPASSEXPIRED;
                        }

                        // Check passato al tentativo di login con uso del CN
                        return (DoLoginLDAPWithCN(obj.DistinguishedName));
                    }
                    finally
                    {
                        if (obj != null) { obj.Dispose(); }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the user's profile within the same bind that checks the credentials, after a
        /// LogonUser probe that can raise a tagged exception first. It returns 1, -1 when the bind
        /// failed without a parsed code, -10 for a down server, or -21 for a missing profile; other
        /// failures leave as exceptions.
        /// </summary>
        private int DoLoginLDAPPlus()
        {
            bool bLogined = false;
            string subPath = null;
            if (!string.IsNullOrEmpty(Container))
                subPath = string.Format("/{0}", Container);
            // azzero i dati di profilo di una login precedente fatta con la stessa istanza
            ldap_nome = ldap_cognome = ldap_fullname = ldap_codicefiscale = ldap_email = ldap_profile = "";

            try
            {
                // Throws through ProcessLdapError for the account states that LogonUserCl
                // recognises; those plain exceptions are not caught by the handlers below and
                // reach LoginLDAPPlus.
                CheckSubErrorCode();

                // The path and credentials are the same as in DoLoginLDAP, and the bound entry
                // also serves as the search root, so the search runs under the container with the
                // user's own rights.
                using (DirectoryEntry directoryEntry = new DirectoryEntry())
                {
                    string connPath = string.Format("LDAP://{0}{1}", Server, subPath);
                    directoryEntry.Username = Login;
                    directoryEntry.Password = Password;
                    directoryEntry.Path = connPath;

                    //forcing the NativeObject to exercise so that it checks the credentials.
                    //If bad username/password, it will throw a COMException saying unknown username or bad password.
                    object tmp = directoryEntry.NativeObject;
                    bLogined = true;

                    // read LDAP properties/attributes
                    DirectorySearcher ds = new DirectorySearcher(directoryEntry);
                    // The value is escaped so that '*' or parentheses in the login match
                    // literally: "a*b" becomes (sAMAccountName=a\2ab).
                    ds.Filter = "(" + Constants.LDAP_ATTR_USERNAME + "=" + EscapeLdapFilterValue(directoryEntry.Username) + ")";
                    string[] propOut = new string[]
                    {
                        Constants.LDAP_ATTR_CN, Constants.LDAP_ATTR_USERNAME,
                        Constants.LDAP_ATTR_NOME, Constants.LDAP_ATTR_COGNOME, Constants.LDAP_ATTR_FULLNAME,
                        Constants.LDAP_ATTR_CODFISC, Constants.LDAP_ATTR_ALBO, Constants.LDAP_ATTR_EMAIL,
                        Constants.LDAP_ATTR_E0, Constants.LDAP_ATTR_UAC,
                        Constants.LDAP_ATTR_MEMBEROF,
                    };
                    foreach (string sPropOut in propOut)
                        ds.PropertiesToLoad.Add(sPropOut);
                    // FindOne returns the first match or null; on null the profile fields stay
                    // empty and only the profile check below can fail.
                    SearchResult result = ds.FindOne();
                    if (result != null)
                    {
                        foreach (string sPropOut in propOut)
                        {
                            // Every value of each attribute is visited, so for a single-valued
                            // attribute the last value wins, and memberOf yields one group DN per
                            // value.
                            foreach (var prop in result.Properties[sPropOut])
                            {
                                if (string.Equals(sPropOut, Constants.LDAP_ATTR_UAC, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int.TryParse(prop.ToString(), out int UserAccountControl);
                                }
                                else if (string.Equals(sPropOut, Constants.LDAP_ATTR_NOME, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ldap_nome = prop.ToString();
                                }
                                else if (string.Equals(sPropOut, Constants.LDAP_ATTR_COGNOME, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ldap_cognome = prop.ToString();
                                }
                                else if (string.Equals(sPropOut, Constants.LDAP_ATTR_FULLNAME, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ldap_fullname = prop.ToString();
                                }
                                else if (string.Equals(sPropOut, Constants.LDAP_ATTR_CODFISC, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ldap_codicefiscale = prop.ToString();
                                }
                                else if (string.Equals(sPropOut, Constants.LDAP_ATTR_EMAIL, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    ldap_email = prop.ToString();
                                }
                                else if (string.Equals(sPropOut, Constants.LDAP_ATTR_MEMBEROF, StringComparison.CurrentCultureIgnoreCase)
                                    && !string.IsNullOrEmpty(GruppoProfilo)
                                    && prop.ToString().Contains(GruppoProfilo))
                                {
                                    // controllo profilo
                                    foreach (var profilo in Profili)
                                    {
                                        if (profilo.Length > 0)
                                        {
                                            // A group matches only when its whole DN equals
                                            // profile plus GruppoProfilo, ignoring case. With
                                            // GruppoProfilo "OU=Prof,DC=x" and profile "CN=A",
                                            // "CN=A,OU=Prof,DC=x" matches and "CN=AB,OU=Prof,DC=x"
                                            // does not.
                                            string check = $"{profilo},{GruppoProfilo}";
                                            if (string.Equals(check, prop.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                // Matches build up with a trailing '^', e.g.
                                                // "CN=A^CN=B^"; break stops at the first profile
                                                // that matches this one group value.
                                                ldap_profile = $"{ldap_profile}{profilo}^";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (DirectoryServicesCOMException dsEx)
            {
                // Stays zero when no code can be parsed, and ProcessLdapError maps zero to its
                // default "Accesso negato".
                LDAPErrors errorCode = 0;

                try
                {
                    // The regex takes the hex digits between " data " and the next comma: "...
                    // data 533, ..." parses to 0x533, ERROR_ACCOUNT_DISABLED, which ends as exit
                    // code -14.
                    string strErr = dsEx.ExtendedErrorMessage;
                    if (!string.IsNullOrEmpty(strErr))
                    {
                        // cerco codice errore restituito dal server
                        Match m = Regex.Match(strErr, " data (?<errCode>[0-9A-Fa-f]+),");
                        if (m.Success)
                        {
                            string strErrCode = m.Groups["errCode"].Value;
                            errorCode = (LDAPErrors)Convert.ToInt32(strErrCode, 16);
                        }
                    }
                    
                }
                catch
                {

                }

                // ProcessLdapError always throws, so this handler never falls through; its
                // exception leaves DoLoginLDAPPlus for LoginLDAPPlus to format.
                ProcessLdapError((int)errorCode);
            }
            catch (COMException comEx)
            {
                // DirectoryServicesCOMException derives from COMException and is handled above, so
                // only other COM errors arrive here. Apart from a down server, they fall through
                // with bLogined as far as it got.
                if (comEx.ErrorCode == SERVER_NON_OPERATIVO)
                    return Constants.EXITCODE_ADSERVERKO;
            }

            // bLogined is set right after the bind, so a failure during the later search still
            // counts as a successful login and is judged only on the profile check.
            if (bLogined)
            {
                // controllo profilo se necessario
                if (!string.IsNullOrEmpty(GruppoProfilo) && ldap_profile.Length == 0)
                    return Constants.EXITCODE_ADPROFILEKO;

                // se arrivo qui va tutto OK
                return 1;
            }

            // -1 has no case of its own in LoginLDAPPlus and is reported as "Errore generico
            // autenticazione".
            return -1;
        }
        /// <summary>
        /// Prepares a value for an LDAP search filter: backslash, '*', '(', ')' and NUL become '\'
        /// plus two hex digits. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Prepares a value for a DN attribute: special characters get a leading backslash and NUL
        /// becomes \00. '#' is escaped only at the start and a space only at either end, so " a#b "
        /// becomes "\ a#b\ ".
        /// </summary>
        private static string EscapeLdapDnValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                switch (ch)
                {
                    case ',': case '+': case '"': case '\\':
                    case '<': case '>': case ';': case '=':
                        sb.Append('\\').Append(ch); break;
                    case '\0': sb.Append("\\00"); break;
                    case '#':
                        if (i == 0) sb.Append('\\');
                        sb.Append(ch); break;
                    case ' ':
                        if (i == 0 || i == value.Length - 1) sb.Append('\\');
                        sb.Append(ch); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Runs a LogonUser probe with the host part of Server as the domain argument. When
        /// LogonUserCl recognises the Win32 code, ProcessLdapError throws; otherwise the method
        /// returns and the directory bind decides.
        /// </summary>
        private void CheckSubErrorCode()
        {
            var serverInfo = Server.Split(':');
            var server = serverInfo[0];
            
            LogonUserCl logonUserCl = new LogonUserCl();
            if (logonUserCl.FindLdapSubErrorCode(server, Login, Password, out int ldapError))
            {
                //Errore LDAP non gestito come tale nelle chiamate ADSI (DirectoryEntry).
                ProcessLdapError(ldapError);
            }
        }
        /// <summary>
        /// Turns a directory or logon error code into an exception and throws in every branch, so
        /// callers never continue past it. Branches tied to an exit code store it in Data;
        /// restriction, lock-out, logon-hours, entry-exists and unknown codes carry none and become
        /// -100 in LoginLDAPPlus.
        /// </summary>
        private static void ProcessLdapError(int errorCode)
        {
            switch (errorCode)
            {
                case (int)LDAPErrors.ERROR_INVALID_PASSWORD:
                    var eccp = new Exception("Password non valida");
                    eccp.Data[Constants.EXCEPTION_EXCODE] = Constants.EXITCODE_ADINVALIDPASS;
                    throw eccp;

                case (int)LDAPErrors.ERROR_PASSWORD_RESTRICTION:
                    throw new Exception("Permessi non sufficienti");

                case (int)LDAPErrors.ERROR_LOGON_FAILURE:
                    var eccl = new Exception("Credenziali non valide");
                    eccl.Data[Constants.EXCEPTION_EXCODE] = Constants.EXITCODE_ADCREDENTIALKO;
                    throw eccl;

                case (int)LDAPErrors.ERROR_INVALID_LOGON_HOURS:
                    //Orario di accesso non consentito.
                    //Condizione che non rientra in alcuna casistica attiva nel funzionamento attuale.
                    throw new Exception("Non è consentito di accedere in questo momento");

                case (int)LDAPErrors.ERROR_PASSWORD_EXPIRED:
                    var ecce = new Exception("Password scaduta");
                    ecce.Data[Constants.EXCEPTION_EXCODE] = Constants.EXITCODE_ADPASSEXPIRED;
                    throw ecce;

                case (int)LDAPErrors.ERROR_ACCOUNT_DISABLED:
                    var ecceds = new Exception("Account sospeso");
                    ecceds.Data[Constants.EXCEPTION_EXCODE] = Constants.EXITCODE_ADUSERSUSPENDED;
                    throw ecceds;

                case (int)LDAPErrors.ERROR_USER_NOT_FOUND:
                    var eccnf = new Exception("Utente non trovato");
                    eccnf.Data[Constants.EXCEPTION_EXCODE] = Constants.EXITCODE_ADLOGINKO;
                    throw eccnf;

                case (int)LDAPErrors.ERROR_ACCOUNT_EXPIRED:
                    var ecceexp = new Exception("Account scaduto");
                    ecceexp.Data[Constants.EXCEPTION_EXCODE] = Constants.EXITCODE_ADUSEREXPIRED;
                    throw ecceexp;

                case (int)LDAPErrors.ERROR_PASSWORD_MUST_CHANGE:
                    var eccpmc = new Exception("L'utente deve cambiare la password");
                    eccpmc.Data[Constants.EXCEPTION_EXCODE] = Constants.EXITCODE_ADCHANGEPASS;
                    throw eccpmc;

                case (int)LDAPErrors.ERROR_ACCOUNT_LOCKED_OUT:
                    throw new Exception("Account bloccato");

                case (int)LDAPErrors.ERROR_ENTRY_EXISTS:
                    //Normale ripetizione dell'evento di login
                    //catturato solo nella finestra EventViewer
                    //non determina anomalie nel funzionamento applicativo.
                    throw new Exception("");

                default:
                    //Accesso negato
                    //Accesso negato a causa di motivi sconosciuti o blocco
                    //prodotto dall'utente corrente, con diritto di accesso
                    //limitato.
                    throw new Exception("Accesso negato");
            }
        }

        /// <summary>
        /// Per utilizzare questa modalità passo in Container il
        /// Distingued Name strutturato in LDAP name. 
        /// Mi baso sul'output del primo controllo delle credenziali
        /// effettuato interrogando per Username.
        /// </summary>
        /// <param name="distinguishedName"></param>
        /// <returns></returns>
        private int DoLoginLDAPWithCN(string distinguishedName)
        {
            bool bLogined = false;
            string subPath = string.Format("/{0}", distinguishedName);
            try
            {
                using (DirectoryEntry directoryEntry = new DirectoryEntry())
                {
                    string connPath = string.Format("LDAP://{0}{1}", Server, subPath);
                    directoryEntry.Username = Login;
                    directoryEntry.Password = Password;
                    directoryEntry.Path = connPath;

                    //forcing the NativeObject to exercise so that it checks the credentials.
                    //If bad username/password, it will throw a COMException saying unknown username or bad password.
                    object tmp = directoryEntry.NativeObject;
                    bLogined = true;
                }
            }
            catch (COMException comEx)
            {
                // Any other COM error is swallowed and ends as -20, which LoginLDAP reports as
                // "Password non valida".
                if (comEx.ErrorCode == SERVER_NON_OPERATIVO)
                    return Constants.EXITCODE_ADSERVERKO;
            }

            if (bLogined)
            {
                // controllo se specificato un gruppo 
                // controllo che l'utente appartenga a quel gruppo
                // se si = ok altrimenti esco con errore
                if (!string.IsNullOrEmpty(Gruppo) && !CheckIsLoginMemberOf())
                    return Constants.EXITCODE_ADGROUPKO;

                // se arrivo qui va tutto OK
                return 1;
            }
            else
            {
                return Constants.EXITCODE_ADINVALIDPASS;
            }
        }

        /// <summary>
        /// Controlla che, in caso di richiesta specifica di gruppo, l'utente appartenga al gruppo richiesto
        /// </summary>
        /// <returns></returns>
        private bool CheckIsLoginMemberOf()
        {
            // Opens a new PrincipalContext with the user's credentials and looks up both the user
            // and the group; a group that is not found gives false.
            using (var contextClient = new PrincipalContext(ContextType.Domain, Server, Container, LDAPBindingOptions, Login, Password))
            {
                // metto in cache l'utente in modo da usarlo successivamente
                using (var user = UserPrincipal.FindByIdentity(contextClient, Login))
                {
                    // metto in cache il gruppo in modo da usarlo successivamente
                    using (var group = GroupPrincipal.FindByIdentity(contextClient, Gruppo))
                    {
                        if (group != null)
                            return user.IsMemberOf(group);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Modalità alternativa non mai utilizzata
        /// mancano le gestioni di eventuali errori della connessione remota
        /// </summary>
        /// <returns></returns>
        private bool IsMemberAD()
        {
            // Keeps only the domain part of the container, so "OU=Users,DC=corp,DC=local" becomes
            // "DC=corp,DC=local" and the context is rooted at the domain.
            string loginContainer = Container;
            if (Container.Contains("DC="))
                loginContainer = Container.Substring(Container.IndexOf("DC="));

            using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, Server, loginContainer, Login, Password))
            {
                UserPrincipal user = UserPrincipal.FindByIdentity(principalContext, Login);
                if (null == user)
                    return false;

                GroupPrincipal targetGroup = GroupPrincipal.FindByIdentity(principalContext, Gruppo);
                if (null == targetGroup)
                    return false;

                // GetAuthorizationGroups also returns groups reached through nesting, and the
                // match is made by SID rather than by name.
                PrincipalSearchResult<Principal> groups = user.GetAuthorizationGroups();

                Principal UserGroup = groups.FirstOrDefault(g => g.Sid == targetGroup.Sid);

                if (null == UserGroup)
                    return false;
            }

            return true;
        }

        #endregion
    }
}
