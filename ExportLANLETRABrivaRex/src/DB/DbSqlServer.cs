/*
 * Wraps one SqlConnection and offers one method per SQL statement the export needs. It checks for
 * and creates the ProtocolliCentriExt and ProtocolloRadarCount tables and the Centri.CodiceRadar
 * column. It reads centres, logins, patients and their latest exam values, and writes protocol
 * enrolments, confirmation dates and per-centre counters. Each method builds its own SqlCommand on
 * the shared connection and none opens it, so OpenConnection must run before any query and
 * CloseConnection after the last. Rows are mapped into Centro, Login, Paziente, Esame and
 * Contatore objects; write methods return the affected-row count, and no method enlists a
 * transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace ExportLANLETRABrivaRex.DB {
    /// <summary>
    /// Metodi di accesso a database SQLServer
    /// </summary>
    internal class DbSqlServer : DbInterface {

        /// <summary>
        /// Connessione al database
        /// </summary>
        private SqlConnection conn;


        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="connectionString"></param>
        internal DbSqlServer(string connectionString) {
            // The connection string is parsed here, but no server is contacted until
            // OpenConnection is called; every command in the class reuses this one instance.
            conn = new SqlConnection(connectionString);
        }


        /// <summary>
        /// Apertura connessione
        /// </summary>
        public void OpenConnection() {
            // Opening only when not already open makes repeated calls harmless, so a caller can
            // call this before each batch of work without tracking the connection state.
            if (conn != null && conn.State != ConnectionState.Open) {
                conn.Open();
            }
        }


        /// <summary>
        /// Chiusura connessione
        /// </summary>
        public void CloseConnection() {
            // Only an open connection is closed, so calling this twice, or before any open, does
            // nothing. The SqlConnection is not disposed, so the same instance can be reopened
            // later by OpenConnection.
            if (conn != null && conn.State == ConnectionState.Open) {
                conn.Close();
            }
        }


        /// <summary>
        /// Verifica l'esistenza della tabella ProtocolliCentriExt
        /// </summary>
        /// <returns></returns>
        public bool CheckProtocolliCentriExtExist() {
            // Probes for the table by running a query against it: if ProtocolliCentriExt is
            // missing, SQL Server raises an error, which the catch turns into false. Any other
            // failure, such as a closed connection, also yields false rather than an exception.
            try {
                using (SqlCommand cmd = new SqlCommand()) {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    // WHERE 1=0 matches no row, so the statement only has to compile against the
                    // table; no data is read and ExecuteScalar returns null, which is ignored.
                    cmd.CommandText = "SELECT 1 FROM ProtocolliCentriExt WHERE 1=0";
                    cmd.ExecuteScalar();
                    return true;
                }
            }
            catch (Exception) {
                return false;
            }
        }


        /// <summary>
        /// Crea la tabella ProtocolliCentriExt
        /// </summary>
        public void ProtocolliCentriCreate() {
            // CREATE TABLE fails if the table already exists, so run this only after
            // CheckProtocolliCentriExtExist has returned false, and follow it with
            // ProtocolliCentriPKCreate and ProtocolliCentriFKCreate, which both need the table.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // DataInput is required while DataConferma may be NULL; InsertDataConferma fills
                // both, and UpdateDataConferma later changes only DataConferma.
                cmd.CommandText = "CREATE TABLE ProtocolliCentriExt (IdCentro int NOT NULL, IdProt int NOT NULL, DataInput smalldatetime NOT NULL, DataConferma smalldatetime NULL)";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Crea la Primary key della tabella ProtocolliCentriExt
        /// </summary>
        public void ProtocolliCentriPKCreate() {
            // The composite key allows one row per (IdCentro, IdProt) pair. With it in place,
            // InsertDataConferma fails for a pair that already has a row, so an existing pair has
            // to be changed through UpdateDataConferma.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "ALTER TABLE ProtocolliCentriExt ADD CONSTRAINT PK_ProtocolloCentriExt PRIMARY KEY NONCLUSTERED (IdCentro, IdProt)";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Crea le Foreign key della tabella ProtocolliCentriExt
        /// </summary>
        public void ProtocolliCentriFKCreate() {
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Adding the constraint needs a Protocolli table keyed on IdProt and fails if
                // existing rows point to a missing IdProt. Once it is added, deleting or
                // renumbering a protocol deletes or renumbers its rows here as well.
                cmd.CommandText = "ALTER TABLE ProtocolliCentriExt ADD CONSTRAINT FK_ProtCentriExt_Prot FOREIGN KEY (IdProt) REFERENCES Protocolli (IdProt) ON UPDATE CASCADE ON DELETE CASCADE";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Elimina la tabella ProtocolliCentriExt
        /// </summary>
        public void ProtocolliCentriDrop() {
            // Every error is swallowed, so dropping a table that does not exist returns silently,
            // and so does any other failure of the DROP.
            try {
                using (SqlCommand cmd = new SqlCommand()) {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = "DROP TABLE ProtocolliCentriExt";
                    cmd.ExecuteNonQuery();
                }
            }
            catch { }
        }


        /// <summary>
        /// Verifica esistenza del protocollo
        /// </summary>
        /// <param name="idProtocollo"></param>
        /// <returns></returns>
        public bool CheckExistProtocollo(int idProtocollo) {
            // Does not catch exceptions, unlike the table probes above; a query error reaches the
            // caller.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "SELECT 1 FROM Protocolli WHERE IdProt=@IdProt";
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProtocollo;
                // ExecuteScalar returns null when no row matches and the constant 1 when the
                // protocol exists, so only the null test matters.
                object value = cmd.ExecuteScalar();
                return (value != null);
            }
        }


        /// <summary>
        /// Inserisce un nuovo protocollo
        /// </summary>
        /// <param name="idProtocollo"></param>
        /// <param name="descrizione"></param>
        /// <returns></returns>
        public int InsertProtocollo(int idProtocollo, string descrizione) {
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Visibile is written as the fixed value -1 for every protocol inserted through
                // this method.
                cmd.CommandText = "INSERT INTO Protocolli (IdProt, Descrizione, Visibile) VALUES (@IdProt, @Descrizione, -1)";
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProtocollo;
                // Trim is called before the command runs, so a null descrizione throws
                // NullReferenceException and nothing is inserted.
                cmd.Parameters.Add("@Descrizione", SqlDbType.VarChar).Value = descrizione.Trim();
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Verifica l'esistenza del campo CodiceRadar nella tabella Centri
        /// </summary>
        /// <returns></returns>
        public bool CheckCodiceRadar() {
            // Same probe as CheckProtocolliCentriExtExist, applied to a column: a missing
            // CodiceRadar makes the query fail and the method return false. A missing Centri table
            // or a closed connection gives false too.
            try {
                using (SqlCommand cmd = new SqlCommand()) {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = "SELECT CodiceRadar FROM Centri WHERE 1=0";
                    cmd.ExecuteScalar();
                    return true;
                }
            }
            catch (Exception) {
                return false;
            }
        }


        /// <summary>
        /// Esegue la creazione del campo CodiceRadar nella tabella Centri
        /// </summary>
        public void CampoCentroCodiceRadarCreate() {
            // The column is nullable, so existing Centri rows simply get NULL. Run this only when
            // CheckCodiceRadar is false, because adding a column that exists fails; GetCentri and
            // UpdateCodiceRadar both need the column.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "ALTER TABLE Centri ADD CodiceRadar varchar(30) NULL";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Esegue la Select dei centri
        /// </summary>
        /// <returns></returns>
        public List<Centro> GetCentri() {
            // Centres with IdCentro 0 or below are left out, and the list is sorted by
            // description. The query names CodiceRadar, so it fails until that column exists.
            List<Centro> centri = new List<Centro>();
            // Declared outside the loop, but a new Centro is created for each row, so the list
            // holds distinct objects.
            Centro centro = null;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "SELECT IdCentro, Descrizione, CodiceLANLETRA, CodiceRadar FROM Centri WHERE IdCentro > 0 ORDER BY Descrizione";
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        centro = new Centro();
                        // Columns are read by position, so the indexes 0 to 3 must follow the
                        // SELECT list; reordering the columns requires changing them here.
                        centro.IdCentro = Convert.ToInt32(reader[0]);
                        // A NULL Descrizione arrives as DBNull, whose ToString is an empty string,
                        // so it becomes "" rather than null. The two codes below are set only when
                        // not NULL; otherwise they keep the Centro defaults.
                        centro.Descrizione = reader[1].ToString().Trim();
                        if (!reader.IsDBNull(2)) {
                            centro.CodiceLANLETRA = reader[2].ToString().Trim();
                        }
                        if (!reader.IsDBNull(3)) {
                            centro.CodiceRadar = reader[3].ToString().Trim();
                        }
                        centri.Add(centro);
                    } // while (reader.Read())
                }
            }
            return centri;
        }


        /// <summary>
        /// Restituisc la stringa di connessione LDAP se abilitata
        /// </summary>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public string GetLDAPString(int? idCentro) {

            string stringaLDAP = null;

            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Two function ids are accepted. Between them, the result depends on whichever row
                // SQL Server returns first; the ORDER BY below only puts the centre's own rows first.
                cmd.CommandText = "SELECT IdScelta, ValoreSTR FROM ImpostazioniModuli WHERE (IdFunzione = 78 OR IdFunzione = 161) ";
                // Without idCentro, no centre condition is added, so rows from every centre take
                // part. The first row then comes from the highest IdCentro that has either
                // setting.
                if (idCentro.HasValue) { 
                    cmd.CommandText += " AND (IdCentro = @IdCentro OR IdCentro = 0) ";
                    cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro.Value;
                }
                // Appended after the optional filter because ORDER BY must come last in the
                // statement. With idCentro = 5, rows for centre 5 sort before those for centre 0.
                cmd.CommandText += " ORDER BY IdCentro DESC";
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    // Only the first row is considered, the centre's own before the centre-0 row.
                    // LDAP counts as enabled only when IdScelta is -1 and ValoreSTR is not NULL; in
                    // every other case the method returns null.
                    if (reader.Read()) {
                        // A NULL IdScelta makes Convert.ToInt16 throw InvalidCastException; any
                        // value other than -1 leaves the result null.
                        Int16 idScelta = Convert.ToInt16(reader["IdScelta"]);
                        if (idScelta == -1) {
                            if(!reader.IsDBNull(reader.GetOrdinal("ValoreSTR"))){
                                // The string is returned as stored, without Trim, unlike the text
                                // fields read elsewhere in this class.
                                stringaLDAP = reader["ValoreSTR"].ToString();
                            }
                        }
                    } // if (reader.Read())
                }
            }            

            return stringaLDAP;
        }


        #region Login

        /// <summary>
        /// Restituisce il login dell'utente
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public Login GetLogin(string userName, int? idCentro) {
            // Passing a null password means no password condition is added, so the login is looked
            // up by user name (and centre, if given) only.
            return GetLogin(userName, null, idCentro);
        }



        /// <summary>
        /// Restituisce il login dell'utente
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public Login GetLogin(string userName, string password, int? idCentro) {

            // The WHERE clause is built in steps, and each appended condition comes with its own
            // parameter. @Login is added last, which is fine because parameters are matched by
            // name, not by position.
            Login login = null;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // LEFT JOIN keeps logins whose centre has no Centri row; DescrCentro is NULL for
                // them and the Login's own IdCentro is still returned.
                cmd.CommandText = "SELECT IdLogin, Disabilitato, DataPassword, Password, Login.IdCentro, Centri.Descrizione AS DescrCentro, Amministratore FROM Login LEFT JOIN Centri ON Centri.IdCentro = Login.IdCentro WHERE (Login = @Login) ";
                if (idCentro.HasValue) {
                    cmd.CommandText += "  AND (Login.IdCentro = @IdCentro)";
                    cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                }
                // A null or empty password adds no condition, so both cases behave like the
                // overload above. Any other value must equal the stored Password under the
                // column's collation for a row to be found.
                if (!string.IsNullOrEmpty(password)) {
                    cmd.CommandText += " AND (Password = @Password)";
                    cmd.Parameters.Add("@Password", SqlDbType.VarChar).Value = password;
                }
                cmd.Parameters.Add("@Login", SqlDbType.VarChar).Value = userName;
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    // Only the first row is read, and the query has no ORDER BY. If the same user
                    // name has rows in several centres and idCentro is null, SQL Server decides
                    // which one is returned. No row means null.
                    if (reader.Read()) {
                        login = new Login();
                        login.IdLogin = Convert.ToInt32(reader["IdLogin"]);
                        // The user name comes from the argument, trimmed, not from the database
                        // row, so it carries the caller's casing.
                        login.NomeUtente = userName.Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("Disabilitato"))) {
                            // Any non-zero value marks the login disabled, for example 1 or -1;
                            // NULL or 0 leaves the Login default.
                            Int16 disabilitato = Convert.ToInt16(reader["Disabilitato"]);
                            if (disabilitato != 0) {
                                login.Disabilitato = true;
                            }
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("DataPassword"))) {
                            login.DataPassword = Convert.ToDateTime(reader["DataPassword"]);
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("Password"))) {
                            login.Password = reader["Password"].ToString();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("IdCentro"))) {
                            login.IdCentro = Convert.ToInt32(reader["IdCentro"]);
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("DescrCentro"))) {
                            login.DescrizioneCentro = reader["DescrCentro"].ToString().Trim();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("Amministratore"))) {
                            // Only -1 grants administrator: a stored 1 leaves Amministratore at
                            // its default, unlike Disabilitato above, where any non-zero value
                            // counts.
                            Int32 amministratore = Convert.ToInt32(reader["Amministratore"]);
                            if (amministratore == -1) {
                                login.Amministratore = true;
                            }
                        }
                    }
                }
            }
            return login;
        }

        #endregion


        #region Protocolli

        /// <summary>
        /// Restituisce la data di conferma del protocollo
        /// </summary>
        /// <param name="idCentro"></param>
        /// <param name="idProt"></param>
        /// <returns></returns>
        public DateTime? GetDataConferma(int idCentro, int idProt) {

            // Reads the confirmation date of one (centre, protocol) pair from the table built by
            // ProtocolliCentriCreate.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "SELECT DataConferma FROM ProtocolliCentriExt WHERE IdCentro = @IdCentro AND IdProt = @IdProt";
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProt;
                object valore = cmd.ExecuteScalar();
                // Null is returned both when no row exists and when the row's DataConferma is
                // NULL; the caller cannot tell these cases apart from the result.
                if (valore != null && valore != DBNull.Value) {
                    return Convert.ToDateTime(valore);
                }
            }

            return null;
        }


        /// <summary>
        /// Inserisce la data di conferma del protocollo
        /// </summary>
        /// <param name="idCentro"></param>
        /// <param name="idProt"></param>
        /// <returns></returns>
        public int InsertDataConferma(int idCentro, int idProt) {
            // Adds the first confirmation for a pair; with the primary key in place, a second call
            // for the same pair fails.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "INSERT INTO ProtocolliCentriExt (IdCentro, IdProt, DataInput, DataConferma) VALUES (@IdCentro, @IdProt, @DataInput, @DataConferma)";
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProt;
                // DateTime.Now is read separately for each parameter, and smalldatetime rounds to
                // the minute. For example, 10:15:40 is stored as 10:16, so both columns normally
                // hold the same minute.
                cmd.Parameters.Add("@DataInput", SqlDbType.SmallDateTime).Value = DateTime.Now;
                cmd.Parameters.Add("@DataConferma", SqlDbType.SmallDateTime).Value = DateTime.Now;
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Aggiorna la data di conferma nella tabella ProtocolliCentriExt
        /// </summary>
        /// <param name="idCentro"></param>
        /// <param name="idProt"></param>
        /// <returns></returns>
        public int UpdateDataConferma(int idCentro, int idProt) {
            // Changes only DataConferma and keeps DataInput. It returns 0 when the pair has no row
            // yet, which means nothing was written and InsertDataConferma is needed instead.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "UPDATE ProtocolliCentriExt SET DataConferma = @DataConferma WHERE IdCentro = @IdCentro AND IdProt = @IdProt";
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProt;
                cmd.Parameters.Add("@DataConferma", SqlDbType.SmallDateTime).Value = DateTime.Now;
                return cmd.ExecuteNonQuery();
            }
        }

        #endregion


        #region Pazienti

        /// <summary>
        /// Ricerca prefiltrata per centro
        /// </summary>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public List<Paziente> GetPazienti(int idCentro) {
            // Lists the active patients of one centre. The list is in whatever order SQL Server
            // returns, since this query has no ORDER BY.
            List<Paziente> pazienti = new List<Paziente>();
            Paziente paziente;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Rows are kept only if Deleted is 0, StatoCart is 0 or NULL, and IdAna is
                // positive; rows with Deleted NULL do not match Deleted = 0.
                cmd.CommandText = "SELECT AnagDati.IdAna, AnagDati.Cognome, AnagDati.Nome, AnagDati.Sesso, AnagDati.DDN, AnagDati.CodFiscale, AnagDati.LuogoNascita, AnagDati.TelPers FROM AnagDati WHERE IdCentro = @IdCentro AND Deleted = 0 AND (StatoCart = 0 OR StatoCart IS NULL) AND IdAna > 0";
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                // Esecuzione query
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        paziente = new Paziente();
                        paziente.IdAna = Convert.ToInt32(reader["IdAna"]);
                        // A NULL Cognome or Nome becomes "" through DBNull.ToString rather than
                        // staying null; the optional fields below are set only when not NULL.
                        paziente.Cognome = reader["Cognome"].ToString().Trim();
                        paziente.Nome = reader["Nome"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("Sesso"))) {
                            // Sesso is copied without Trim, while the other text fields are
                            // trimmed.
                            paziente.Sesso = reader["Sesso"].ToString();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("DDN"))) {
                            // The direct cast requires DDN to come back as a DateTime; TelPers is
                            // stored into Cellulare below.
                            paziente.Ddn = (DateTime)reader["DDN"];
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("CodFiscale"))) {
                            paziente.CodFiscale = reader["CodFiscale"].ToString().Trim();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("LuogoNascita"))) {
                            paziente.LuogoNascita = reader["LuogoNascita"].ToString().Trim();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("TelPers"))) {
                            paziente.Cellulare = reader["TelPers"].ToString().Trim();
                        }
                        pazienti.Add(paziente);
                    } // while (reader.Read())
                }
            }
            return pazienti;
        }


        /// <summary>
        /// Restituisce l'ultimo tipo di diabete
        /// </summary>
        /// <param name="idAna"></param>
        /// <returns></returns>
        public int? GetUltimoTipoDiab(int idAna) {

            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // ExecuteScalar takes the first column of the first row, and ORDER BY Data DESC
                // makes that the most recent record. If that newest record has a NULL TipoDiabete,
                // the method returns null even when older records have a value.
                cmd.CommandText = "SELECT TipoDiabete FROM AnamnesiDiabetologica WHERE AnamnesiDiabetologica.IdAna = @IdAna ORDER BY Data DESC";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                object valore = cmd.ExecuteScalar();
                if (valore != null && valore != DBNull.Value) {
                    return Convert.ToInt32(valore);
                }
            }

            return null;
        }


        /// <summary>
        /// Esegue la ricerca dell'ultimo HbA1c
        /// </summary>
        /// <param name="idAna"></param>
        /// <returns></returns>
        public Esame GetUltimoHbA1c(int idAna) {

            Esame esame = null;

            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Two exam codes are searched together. On equal dates the higher IdValore wins,
                // so -231 sorts before -1651 when both exist for the same day.
                cmd.CommandText = "SELECT ValoriNumDati.Data, ValoriNumDati.Valore, ValoriNumDati.IdValore FROM ValoriNumDati WHERE ValoriNumDati.IdAna = @IdAna AND (IdValore = -231 OR IdValore = -1651) ORDER BY ValoriNumDati.Data DESC, ValoriNumDati.IdValore DESC";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    // Only the newest row is inspected. If its Valore is NULL the result is null,
                    // and older rows with a value are not considered.
                    if (reader.Read() && reader["Valore"] != DBNull.Value) {
                        esame = new Esame();
                        // IdValore is filled in so the caller can tell which of the two codes
                        // supplied the value.
                        esame.IdValore = Convert.ToInt32(reader["IdValore"]);
                        esame.DataEsame = Convert.ToDateTime(reader["Data"]);
                        esame.Valore = Convert.ToDouble(reader["Valore"]);
                    }
                }
            }

            return esame;
        }


        /// <summary>
        /// Esegue la ricerca dell'ultimo valore dell'esame indicato
        /// </summary>
        /// <param name="idAna"></param>
        /// <param name="idValore"></param>
        /// <returns></returns>
        public Esame GetUltimoEsame(int idAna, int idValore) {

            Esame esame = null;

            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Same newest-row rule as GetUltimoHbA1c, for a single code chosen by the caller.
                // Esame.IdValore is not set here and keeps its default; ties on Data have no
                // second sort key.
                cmd.CommandText = "SELECT ValoriNumDati.Data, ValoriNumDati.Valore FROM ValoriNumDati WHERE ValoriNumDati.IdAna = @IdAna AND ValoriNumDati.IdValore = @IdValore ORDER BY ValoriNumDati.Data DESC";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                cmd.Parameters.Add("@IdValore", SqlDbType.Int).Value = idValore;
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    if (reader.Read() && reader["Valore"] != DBNull.Value) {
                        esame = new Esame();
                        esame.DataEsame = Convert.ToDateTime(reader["Data"]);
                        esame.Valore = Convert.ToDouble(reader["Valore"]);
                    }
                }
            }

            return esame;
        }


        /// <summary>
        /// Esegue la ricerca dell'ultimo eGFR
        /// </summary>
        /// <param name="idAna"></param>
        /// <returns></returns>
        public Esame GetUltimoEgfr(int idAna) {

            Esame esame = null;

            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Six codes compete for the newest row. On the same date the order is -297, -808,
                // -1348, -1368, -1369, -1820, because IdValore DESC puts the highest value first.
                cmd.CommandText = "SELECT ValoriNumDati.Data, ValoriNumDati.Valore, ValoriNumDati.IdValore FROM ValoriNumDati WHERE ValoriNumDati.IdAna = @IdAna AND IdValore IN (-297, -1368, -1369, -1820, -1348, -808) ORDER BY ValoriNumDati.Data DESC, ValoriNumDati.IdValore DESC";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    // As in GetUltimoHbA1c, a NULL Valore on the newest row yields null without
                    // falling back to older rows.
                    if (reader.Read() && reader["Valore"] != DBNull.Value) {
                        esame = new Esame();
                        esame.IdValore = Convert.ToInt32(reader["IdValore"]);
                        esame.DataEsame = Convert.ToDateTime(reader["Data"]);
                        esame.Valore = Convert.ToDouble(reader["Valore"]);
                    }
                }
            }

            return esame;
        }

        /// <summary>
        /// Verifica la presenza di codifiche nelle schede del paziente
        /// </summary>
        /// <param name="idAna"></param>
        /// <returns></returns>
        public bool CheckSchedeCodificheDati(int idAna) {
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // True when at least one row of the patient carries any of the listed codes;
                // ExecuteScalar returns null when none match.
                cmd.CommandText = "SELECT 1 FROM SchedeCodificheDati WHERE IdAna = @IdAna AND IdCodice IN (-3028, -3029, -3030, -3031, -3032, -3033, -3034, -3035, -3039, -3040, -3044)";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                return (cmd.ExecuteScalar() != null);
            }
        }


        /// <summary>
        /// Verifica la presenza di farmaci nel periodo indicato
        /// </summary>
        /// <param name="idAna"></param>
        /// <param name="dataDa"></param>
        /// <param name="dataA"></param>
        /// <returns></returns>
        public bool CheckFarmaciDatiDescr(int idAna, DateTime dataDa, DateTime dataA) {
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Whole days: from dataDa at 00:00 up to the midnight that ends dataA's day, so a
                // row at 10 March 09:00 counts for dataA = 10 March 14:00.
                cmd.CommandText = "SELECT 1 FROM FarmaciDatiDescr WHERE (FarmaciDatiDescr.IdAna = @IdAna) AND (FarmaciDatiDescr.Data >= @DataDa)  AND (FarmaciDatiDescr.Data < @DataA)";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                // Date drops the time, so a dataDa of 14:00 still includes rows from earlier that
                // same day.
                cmd.Parameters.Add("@DataDa", SqlDbType.SmallDateTime).Value = dataDa.Date;
                cmd.Parameters.Add("@DataA", SqlDbType.SmallDateTime).Value = dataA.Date.AddDays(1);
                return (cmd.ExecuteScalar() != null);
            }
        }

        /// <summary>
        /// Elimina il paziente dal protocollo
        /// </summary>
        /// <param name="idAna"></param>
        /// <param name="idProt"></param>
        /// <returns></returns>
        public int DeleteProtocolliDati(int idAna, int idProt) {
            // Removes one patient's enrolment rows for one protocol and returns the number
            // deleted, 0 if the patient was not enrolled.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "DELETE FROM ProtocolliDati WHERE IdAna = @IdAna AND IdProt = @IdProt";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProt;
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Elimina i dati di protocollo per tutti i pazienti di un centro
        /// </summary>
        /// <param name="idProt"></param>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public int DeleteProtocolliDatiPerCentro(int idProt, int idCentro) { 
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Covers every AnagDati row of the centre, with no Deleted or StatoCart filter, so
                // it also removes enrolments of patients that GetPazienti would not list.
                cmd.CommandText = "DELETE FROM ProtocolliDati WHERE IdProt = @IdProt AND IdAna IN (SELECT IdAna FROM AnagDati WHERE IdCentro = @IdCentro)";
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProt;
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                return cmd.ExecuteNonQuery();
            }        
        }


        /// <summary>
        /// Inserisce un nuovo paziente nel protocollo
        /// </summary>
        /// <param name="idAna"></param>
        /// <param name="idLogin"></param>
        /// <param name="idProt"></param>
        /// <returns></returns>
        public int InsertProtocolliDati(int idAna, int idLogin, int idProt) {
            // Nothing here checks for an existing enrolment; DataInizio is today's date at
            // midnight, while DataInput keeps the current time rounded to the minute by
            // smalldatetime.
            int valore = 0;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "INSERT INTO ProtocolliDati (IdAna, IdProt, DataInizio, IdLoginInput, DataInput) VALUES (@IdAna, @IdProt, @DataInizio, @IdLoginInput, @DataInput)";
                cmd.Parameters.Add("@IdAna", SqlDbType.Int).Value = idAna;
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProt;
                cmd.Parameters.Add("@DataInizio", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                cmd.Parameters.Add("@IdLoginInput", SqlDbType.Int).Value = idLogin;
                cmd.Parameters.Add("@DataInput", SqlDbType.SmallDateTime).Value = DateTime.Now;
                valore = cmd.ExecuteNonQuery();
            }
            return valore;
        }


        /// <summary>
        /// Ricerca prefiltrata per centro, cognome, nome, sesso, per protocollo arruolati
        /// </summary>
        /// <param name="idCentro"></param>
        /// <param name="cognome"></param>
        /// <param name="nome"></param>
        /// <param name="sesso"></param>
        /// <param name="idProt"></param>
        public List<Paziente> GetPazientiArruolati(int idCentro, string cognome, string nome, string sesso, int idProt) {
            List<Paziente> pazienti = new List<Paziente>();
            Paziente paziente;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // Putting IdProt in the INNER JOIN keeps only patients enrolled in that protocol.
                // A patient with more than one ProtocolliDati row for it appears once per row.
                // There is no Deleted filter here.
                cmd.CommandText = "SELECT AnagDati.IdAna, AnagDati.Cognome, AnagDati.Nome, AnagDati.Sesso, AnagDati.DDN, AnagDati.CodFiscale, AnagDati.LuogoNascita, AnagDati.TelPers FROM AnagDati INNER JOIN ProtocolliDati ON AnagDati.IdAna = ProtocolliDati.IdAna AND ProtocolliDati.IdProt = @IdProt WHERE AnagDati.IdCentro = @IdCentro ";
                cmd.Parameters.Add("@IdProt", SqlDbType.Int).Value = idProt;
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                // Blank or whitespace-only filters are skipped. Name filters match by prefix after
                // trimming: " Ros " becomes "Ros%" and matches Rossi and Rosa. Any % or _ typed by
                // the user acts as a wildcard.
                if (cognome != null && cognome.Trim() != string.Empty) {
                    cmd.Parameters.Add("@Cognome", SqlDbType.Char).Value = cognome.Trim() + "%";
                    cmd.CommandText += " AND AnagDati.Cognome LIKE @Cognome";
                }
                if (nome != null && nome.Trim() != string.Empty) {
                    cmd.Parameters.Add("@Nome", SqlDbType.Char).Value = nome.Trim() + "%";
                    cmd.CommandText += " AND AnagDati.Nome LIKE @Nome";
                }
                // The blank check uses the trimmed value, but the untrimmed sesso is sent, so " M"
                // is compared as typed.
                if (sesso != null && sesso.Trim() != string.Empty) {
                    cmd.Parameters.Add("@Sesso", SqlDbType.Char).Value = sesso;
                    cmd.CommandText += " AND AnagDati.Sesso = @Sesso";
                }
                // ORDER BY is appended after all optional conditions because it must close the
                // statement.
                cmd.CommandText += " ORDER BY AnagDati.Cognome, AnagDati.Nome";
                // Esecuzione query
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        paziente = new Paziente();
                        paziente.IdAna = Convert.ToInt32(reader["IdAna"]);
                        paziente.Cognome = reader["Cognome"].ToString().Trim();
                        paziente.Nome = reader["Nome"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("Sesso"))) {
                            paziente.Sesso = reader["Sesso"].ToString();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("DDN"))) {
                            paziente.Ddn = (DateTime)reader["DDN"];
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("CodFiscale"))) {
                            paziente.CodFiscale = reader["CodFiscale"].ToString().Trim();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("LuogoNascita"))) {
                            paziente.LuogoNascita = reader["LuogoNascita"].ToString().Trim();
                        }
                        if (!reader.IsDBNull(reader.GetOrdinal("TelPers"))) {
                            paziente.Cellulare = reader["TelPers"].ToString().Trim();
                        }
                        pazienti.Add(paziente);
                    } // while (reader.Read())
                }
            }
            return pazienti;
        }


        #endregion


        #region Contatori

        /// <summary>
        /// Verifica l'esistenza della tabella ProtocolloRadarCount
        /// </summary>
        /// <returns></returns>
        public bool CheckProtocolloRadarCountExist() {
            // Same zero-row probe as CheckProtocolliCentriExtExist: false when the table is
            // missing or the query fails for any other reason.
            try {
                using (SqlCommand cmd = new SqlCommand()) {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    cmd.CommandText = "SELECT 1 FROM ProtocolloRadarCount WHERE 1=0";
                    cmd.ExecuteScalar();
                    return true;
                }
            }
            catch (Exception) {
                return false;
            }
        }


        /// <summary>
        /// Crea la tabella ProtocolloRadarCount
        /// </summary>
        public void ProtocolloRadarCountCreate() {
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                // IdCentro is the primary key, so each centre has at most one counter row. Every
                // column is NOT NULL, and DataUltimoArruolamento is datetime rather than
                // smalldatetime, so it keeps seconds.
                cmd.CommandText = "CREATE TABLE ProtocolloRadarCount (IdCentro int NOT NULL PRIMARY KEY, Eta int NOT NULL, Diabete int NOT NULL, DiabeteNull int NOT NULL, HbA1c int NOT NULL, HbA1cNull int NOT NULL, HbA1cObsoleto int NOT NULL, Bmi int NOT NULL, BmiNull int NOT NULL, BmiObsoleto int NOT NULL, Sistolica int NOT NULL, SistolicaNull int NOT NULL, SistolicaObsoleto int NOT NULL, Egfr int NOT NULL, EgfrNull int NOT NULL, EgfrObsoleto int NOT NULL, ClassificazioniCuore int NOT NULL, ScoreQ int NOT NULL, DataUltimoArruolamento datetime NOT NULL)";
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Inserisce un nuovo contatore qualità dati per il centro
        /// </summary>
        /// <param name="contatore"></param>
        /// <returns></returns>
        public int InsertProtocolloRadarCount(Contatore contatore) {
            // A second insert for a centre that already has a row violates the primary key; a
            // counter is replaced with DeleteProtocolloRadarCount followed by this insert.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "INSERT INTO ProtocolloRadarCount (IdCentro, Eta, Diabete, DiabeteNull, HbA1c, HbA1cNull, HbA1cObsoleto, Bmi, BmiNull, BmiObsoleto, Sistolica, SistolicaNull, SistolicaObsoleto, Egfr, EgfrNull, EgfrObsoleto, ClassificazioniCuore, ScoreQ, DataUltimoArruolamento) VALUES (@IdCentro, @Eta, @Diabete, @DiabeteNull, @HbA1c, @HbA1cNull, @HbA1cObsoleto, @Bmi, @BmiNull, @BmiObsoleto, @Sistolica, @SistolicaNull, @SistolicaObsoleto, @Egfr, @EgfrNull, @EgfrObsoleto, @ClassificazioniCuore, @ScoreQ, @DataUltimoArruolamento)";
                // Each parameter is read from a field of contatore, so a null contatore throws
                // NullReferenceException before the command runs.
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = contatore.idCentro;
                cmd.Parameters.Add("@Eta", SqlDbType.Int).Value = contatore.eta;
                cmd.Parameters.Add("@Diabete", SqlDbType.Int).Value = contatore.diabete;
                cmd.Parameters.Add("@DiabeteNull", SqlDbType.Int).Value = contatore.diabeteNull;
                cmd.Parameters.Add("@HbA1c", SqlDbType.Int).Value = contatore.hba1c;
                cmd.Parameters.Add("@HbA1cNull", SqlDbType.Int).Value = contatore.hba1cNull;
                cmd.Parameters.Add("@HbA1cObsoleto", SqlDbType.Int).Value = contatore.hba1cObsoleto;
                cmd.Parameters.Add("@Bmi", SqlDbType.Int).Value = contatore.bmi;
                cmd.Parameters.Add("@BmiNull", SqlDbType.Int).Value = contatore.bmiNull;
                cmd.Parameters.Add("@BmiObsoleto", SqlDbType.Int).Value = contatore.bmiObsoleto;
                cmd.Parameters.Add("@Sistolica", SqlDbType.Int).Value = contatore.sistolica;
                cmd.Parameters.Add("@SistolicaNull", SqlDbType.Int).Value = contatore.sistolicaNull;
                cmd.Parameters.Add("@SistolicaObsoleto", SqlDbType.Int).Value = contatore.sistolicaObsoleto;
                cmd.Parameters.Add("@Egfr", SqlDbType.Int).Value = contatore.egfr;
                cmd.Parameters.Add("@EgfrNull", SqlDbType.Int).Value = contatore.egfrNull;
                cmd.Parameters.Add("@EgfrObsoleto", SqlDbType.Int).Value = contatore.egfrObsoleto;
                cmd.Parameters.Add("@ClassificazioniCuore", SqlDbType.Int).Value = contatore.classificazioniCuore;
                cmd.Parameters.Add("@ScoreQ", SqlDbType.Int).Value = contatore.scoreQ;
                cmd.Parameters.Add("@DataUltimoArruolamento", SqlDbType.DateTime).Value = contatore.dataUltimoArruolamento;
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Elimina il contatore qualità dati per il centro
        /// </summary>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public int DeleteProtocolloRadarCount(int idCentro) {
            // Returns 1 when the centre's row was removed and 0 when it had none, since IdCentro
            // is the key.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "DELETE FROM ProtocolloRadarCount WHERE IdCentro = @IdCentro";
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Restituisce il contatore qualità dati per il centro
        /// </summary>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public Contatore GetProtocolloRadarCount(int idCentro) {
            // Returns null when the centre has no counter row. idCentro is used only in the WHERE
            // clause and is not copied into the returned object.
            Contatore contatore = null;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "SELECT Eta, Diabete, DiabeteNull, HbA1c, HbA1cNull, HbA1cObsoleto, Bmi, BmiNull, BmiObsoleto, Sistolica,        SistolicaNull, SistolicaObsoleto, Egfr, EgfrNull, EgfrObsoleto, ClassificazioniCuore, ScoreQ, DataUltimoArruolamento FROM ProtocolloRadarCount WHERE IdCentro = @IdCentro";
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                using (SqlDataReader reader = cmd.ExecuteReader()) {
                    if (reader.Read()) {
                        contatore = new Contatore();
                        // Values are converted without IsDBNull checks; the table as created above
                        // declares every column NOT NULL.
                        contatore.eta = Convert.ToInt32(reader["Eta"]);
                        contatore.diabete = Convert.ToInt32(reader["Diabete"]);
                        contatore.diabeteNull = Convert.ToInt32(reader["DiabeteNull"]);
                        contatore.hba1c = Convert.ToInt32(reader["HbA1c"]);
                        contatore.hba1cNull = Convert.ToInt32(reader["HbA1cNull"]);
                        contatore.hba1cObsoleto = Convert.ToInt32(reader["HbA1cObsoleto"]);
                        contatore.bmi = Convert.ToInt32(reader["Bmi"]);
                        contatore.bmiNull = Convert.ToInt32(reader["BmiNull"]);
                        contatore.bmiObsoleto = Convert.ToInt32(reader["BmiObsoleto"]);
                        contatore.sistolica = Convert.ToInt32(reader["Sistolica"]);
                        contatore.sistolicaNull = Convert.ToInt32(reader["SistolicaNull"]);
                        contatore.sistolicaObsoleto = Convert.ToInt32(reader["SistolicaObsoleto"]);
                        contatore.egfr = Convert.ToInt32(reader["Egfr"]);
                        contatore.egfrNull = Convert.ToInt32(reader["EgfrNull"]);
                        contatore.egfrObsoleto = Convert.ToInt32(reader["EgfrObsoleto"]);
                        contatore.classificazioniCuore = Convert.ToInt32(reader["ClassificazioniCuore"]);
                        contatore.scoreQ = Convert.ToInt32(reader["ScoreQ"]);
                        contatore.dataUltimoArruolamento = Convert.ToDateTime(reader["DataUltimoArruolamento"]);
                    }
                }
            }
            return contatore;
        }


        #endregion


        #region Codice Radar Centro

        /// <summary>
        /// Aggiorna il codice radar per il centro
        /// </summary>
        /// <param name="codiceRadar"></param>
        /// <param name="idCentro"></param>
        /// <returns></returns>
        public int UpdateCodiceRadar(string codiceRadar, int idCentro) {
            // Needs the CodiceRadar column, which CampoCentroCodiceRadarCreate adds. It returns 0
            // when no centre has this IdCentro.
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = conn;
                cmd.CommandText = "UPDATE Centri SET CodiceRadar = @CodiceRadar WHERE IdCentro = @IdCentro";
                // The code is trimmed before saving, and GetCentri trims it again on read; a null
                // codiceRadar throws before the update is sent.
                cmd.Parameters.Add("@CodiceRadar", SqlDbType.VarChar).Value = codiceRadar.Trim();
                cmd.Parameters.Add("@IdCentro", SqlDbType.Int).Value = idCentro;
                return cmd.ExecuteNonQuery();
            }
        }


        #endregion

    }
}
