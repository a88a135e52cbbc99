/*
 * Runs every SQL statement the export needs against an Oracle database, over one OracleConnection
 * created in the constructor. Schema methods probe for and create the ProtocolliCentriExt and
 * ProtocolloRadarCount tables and the Centri.CodiceRadar column. Read methods load centres, the
 * login, a settings string, patients and their latest lab values, returning plain objects. Write
 * methods maintain protocols, enrolments, confirmation dates and per-centre counters. Each method
 * builds and disposes its own OracleCommand and never opens the connection itself, so
 * OpenConnection must come before any of them and CloseConnection after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;

namespace ExportLANLETRABrivaRex.DB
{
    /// <summary>
    /// Every method follows the same pattern: a new command on the shared connection, named
    /// colon-prefixed bind parameters, then ExecuteScalar, ExecuteNonQuery or a reader. Without an
    /// explicit transaction, each write stands alone, and a failure halfway through a sequence of
    /// calls leaves the earlier writes in place.
    /// </summary>
    internal class DbOracle : DbInterface
    {
        /// <summary>
        /// The connection is assigned once in the constructor and never replaced. Every command
        /// uses it, so every call shares one session and depends on its open state.
        /// </summary>
        private OracleConnection conn;

        /// <summary>
        /// Only builds the connection object and does not open it, so nothing reaches the database
        /// until OpenConnection.
        /// </summary>
        internal DbOracle(string connectionString)
        {
            conn = new OracleConnection(connectionString);
        }

        /// <summary>
        /// Calling this twice does no harm, because an already open connection is skipped. Any
        /// other state, including Closed, leads to Open.
        /// </summary>
        public void OpenConnection()
        {
            if (conn != null && conn.State != ConnectionState.Open)
                conn.Open();
        }

        /// <summary>
        /// Closes only an open connection, so calling it on a closed one, or twice in a row, does
        /// nothing.
        /// </summary>
        public void CloseConnection()
        {
            if (conn != null && conn.State == ConnectionState.Open)
                conn.Close();
        }

        #region protocolliCentriExt

        /// <summary>
        /// Probes for the ProtocolliCentriExt table. Any exception is reported as false, so a
        /// closed connection or a missing privilege looks the same as a missing table. A caller
        /// acting on that false value would then try to create the table and fail there.
        /// </summary>
        public bool CheckProtocolliCentriExtExist()
        {
            bool result;
            try
            {
                using (OracleCommand command = new OracleCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.Connection = conn;
                    // The WHERE 1=0 filter returns no rows, but Oracle still has to resolve the
                    // table name, so the query fails exactly when the table cannot be seen. The
                    // null from ExecuteScalar is ignored.
                    command.CommandText = "SELECT 1 FROM ProtocolliCentriExt WHERE 1=0";

                    command.ExecuteScalar();

                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates the per-centre confirmation table with a nullable DataConferma. It throws if the
        /// table already exists, so the existence probe comes first. The primary key and the
        /// foreign key are added by the two methods below, which need this table to be in place.
        /// </summary>
        public void ProtocolliCentriCreate()
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "CREATE TABLE ProtocolliCentriExt (IdCentro int NOT NULL, IdProt int NOT NULL, DataInput date NOT NULL, DataConferma date NULL)";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Makes (IdCentro, IdProt) the primary key, so a centre holds at most one row per
        /// protocol. A repeated pair must then go through UpdateDataConferma, because
        /// InsertDataConferma would violate the key.
        /// </summary>
        public void ProtocolliCentriPKCreate()
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "ALTER TABLE ProtocolliCentriExt ADD CONSTRAINT PK_ProtocolliCentroExt PRIMARY KEY (IdCentro, IdProt)";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Links IdProt to Protocolli.IdProt. ON DELETE CASCADE removes a centre's confirmation
        /// rows when their protocol row is deleted. Any existing row whose IdProt has no match in
        /// Protocolli makes this statement fail.
        /// </summary>
        public void ProtocolliCentriFKCreate()
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "ALTER TABLE ProtocolliCentriExt ADD CONSTRAINT FK_ProtCentriExt_Prot FOREIGN KEY (IdProt) REFERENCES Protocolli (IdProt) ON DELETE CASCADE";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every error is caught and ignored. Calling this when the table does not exist is
        /// therefore a no-op, and the caller cannot tell whether the drop happened.
        /// </summary>
        public void ProtocolliCentriDrop()
        {
            try
            {
                using (OracleCommand command = new OracleCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.Connection = conn;
                    command.CommandText = "DROP TABLE ProtocolliCentriExt";

                    command.ExecuteNonQuery();
                }
            }
            catch { }
        }
        #endregion protocolliCentriExt

        #region protocolli

        /// <summary>
        /// ExecuteScalar yields the literal 1 from the first matching row, or null when no
        /// Protocolli row has this id. That null is the only thing that turns the result false.
        /// </summary>
        public bool CheckExistProtocollo(int idProtocollo)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT 1 FROM Protocolli WHERE IdProt=:IdProt";

                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProtocollo;

                object obj = command.ExecuteScalar();

                return obj != null;
            }
        }

        /// <summary>
        /// Adds a protocol with a trimmed description and Visibile fixed at -1, and returns the
        /// affected row count, which is 1 on success. A null descrizione throws at Trim before any
        /// SQL is sent.
        /// </summary>
        public int InsertProtocollo(int idProtocollo, string descrizione)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "INSERT INTO Protocolli (IdProt, Descrizione, Visibile) VALUES (:IdProt, :Descrizione, -1)";

                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProtocollo;
                command.Parameters.Add(":Descrizione", OracleType.VarChar).Value = descrizione.Trim();

                return command.ExecuteNonQuery();
            }
        }
        #endregion protocolli

        #region centri

        /// <summary>
        /// Same probe as for the tables, but for a column: the query fails when Centri lacks
        /// CodiceRadar. Any failure yields false, including a missing Centri table or a closed
        /// connection.
        /// </summary>
        public bool CheckCodiceRadar()
        {
            bool result;
            try
            {
                using (OracleCommand command = new OracleCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.Connection = conn;
                    command.CommandText = "SELECT CodiceRadar FROM Centri WHERE 1=0";

                    command.ExecuteScalar();

                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds CodiceRadar as a nullable varchar2(30) column to Centri. It fails if the column
        /// already exists, so CheckCodiceRadar is the guard for it. UpdateCodiceRadar writes this
        /// column and GetCentri reads it.
        /// </summary>
        public void CampoCentroCodiceRadarCreate()
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "ALTER TABLE Centri ADD CodiceRadar varchar2(30) NULL";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads the centres with a positive IdCentro, sorted by description; id 0 and negative ids
        /// are excluded. When no centre qualifies, the result is an empty list, not null.
        /// </summary>
        public List<Centro> GetCentri()
        {
            List<Centro> centri = new List<Centro>();

            // Declared outside the loop but replaced by a new object on every row, so the list
            // never holds the same instance twice.
            Centro centro = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;

                command.CommandText = "SELECT IdCentro, Descrizione, CodiceLANLETRA, CodiceRadar FROM Centri WHERE IdCentro > 0 ORDER BY Descrizione";

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        centro = new Centro();

                        // Columns are read by position, so they depend on the SELECT order: 0 is
                        // IdCentro, 1 Descrizione, 2 CodiceLANLETRA and 3 CodiceRadar. Reordering
                        // the SELECT changes which field each value lands in.
                        centro.IdCentro = Convert.ToInt32(reader[0]);
                        // Descrizione has no null check; a NULL becomes an empty string, because
                        // DBNull.ToString returns "".
                        centro.Descrizione = reader[1].ToString().Trim();
                        // The two codes are optional. When a code is NULL, its field keeps the
                        // Centro default, so consumers must handle a centre without a LANLETRA or
                        // Radar code.
                        if (!reader.IsDBNull(2))
                            centro.CodiceLANLETRA = reader[2].ToString().Trim();
                        if (!reader.IsDBNull(3))
                            centro.CodiceRadar = reader[3].ToString().Trim();
                        centri.Add(centro);
                    }
                }
            }
            return centri;
        }
        #endregion centri

        #region impostazioni

        /// <summary>
        /// Looks for one settings row under two function ids and returns its ValoreSTR only when
        /// that row's IdScelta is -1. The result is null when no row matches, when IdScelta is
        /// anything else, or when ValoreSTR is NULL. Without idCentro, rows of every centre qualify
        /// and the highest IdCentro is taken.
        /// </summary>
        public string GetLDAPString(int? idCentro)
        {
            string ldapString = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT IdScelta, ValoreSTR FROM ImpostazioniModuli WHERE (IdFunzione = 78 OR IdFunzione = 161) ";
                if (idCentro.HasValue)
                {
                    // Centre 0 works as a fallback, because the descending sort puts a positive
                    // centre id first. For example, with rows for centres 0 and 5 and idCentro 5,
                    // the centre-5 row is read. With idCentro 7 and only a centre-0 row, the
                    // centre-0 row is read.
                    command.CommandText += " AND (IdCentro = :IdCentro OR IdCentro = 0) ";

                    command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro.Value;
                }
                // Appended last so it closes both variants of the WHERE clause; its leading space
                // keeps the tokens separate.
                command.CommandText += " ORDER BY IdCentro DESC";

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read: the centre's own row comes before the centre-0
                    // row; when both function ids exist, which one is used depends on the database.
                    if (reader.Read())
                    {
                        // IdScelta acts as a switch: any value other than -1 leaves the result
                        // null, even when ValoreSTR holds text. A NULL IdScelta makes
                        // Convert.ToInt16 throw InvalidCastException.
                        if (Convert.ToInt16(reader["IdScelta"]) == -1)
                        {
                            if (!reader.IsDBNull(reader.GetOrdinal("ValoreSTR")))
                                ldapString = reader["ValoreSTR"].ToString();
                        }
                    }
                }
            }
            return ldapString;
        }
        #endregion impostazioni

        #region login

        /// <summary>
        /// Passing null as the password removes the password filter, so this overload matches on
        /// the user name, plus the centre when given, whatever password is stored.
        /// </summary>
        public Login GetLogin(string userName, int? idCentro)
        {
            return GetLogin(userName, null, idCentro);
        }

        /// <summary>
        /// Returns the first Login row whose upper-cased name equals the caller's name, optionally
        /// narrowed by centre and by exact password, or null when nothing matches. The LEFT JOIN
        /// keeps logins whose centre is missing from Centri; only DescrizioneCentro stays unset for
        /// them. The query has no ORDER BY, so if several rows match, the database picks the one
        /// returned.
        /// </summary>
        public Login GetLogin(string userName, string password, int? idCentro)
        {
            Login login = null;
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT IdLogin, Disabilitato, DataPassword, Password, Login.IdCentro, Centri.Descrizione AS DescrCentro, Amministratore ";
                command.CommandText += "FROM Login ";
                command.CommandText += "LEFT JOIN Centri ON Centri.IdCentro = Login.IdCentro ";
                // UPPER on the column and ToUpper on the parameter make the match
                // case-insensitive. For example, " admin " and "Admin" both look up "ADMIN".
                command.CommandText += "WHERE (UPPER(Login) = :Login) ";

                if (idCentro.HasValue)
                {
                    command.CommandText += "  AND (Login.IdCentro = :IdCentro)";

                    // Parameters bind by name, so adding :Login after the optional ones does not
                    // depend on their order in the text.
                    command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;
                }

                // An empty string counts as no password, just like null, so this call then behaves
                // like the two-argument overload. A given password is compared with the stored
                // value exactly, including case.
                if (!string.IsNullOrEmpty(password))
                {
                    command.CommandText += " AND (Password = :Password)";

                    command.Parameters.Add(":Password", OracleType.VarChar).Value = password;
                }

                // A null userName throws here, before the query runs.
                command.Parameters.Add(":Login", OracleType.VarChar).Value = userName.Trim().ToUpper();

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read()) 
                    {
                        login = new Login();

                        login.IdLogin = Convert.ToInt32(reader["IdLogin"]);
                        // NomeUtente keeps the caller's trimmed spelling rather than the stored
                        // one, so its case may differ from the database.
                        login.NomeUtente = userName.Trim();
                        // Any non-zero Disabilitato marks the login disabled. NULL or 0 leaves the
                        // field at its default.
                        if (!reader.IsDBNull(reader.GetOrdinal("Disabilitato")) && Convert.ToInt16(reader["Disabilitato"]) != 0)
                            login.Disabilitato = true;
                        if (!reader.IsDBNull(reader.GetOrdinal("DataPassword")))
                            login.DataPassword = Convert.ToDateTime(reader["DataPassword"]);
                        if (!reader.IsDBNull(reader.GetOrdinal("Password")))
                            login.Password = reader["Password"].ToString();
                        if (!reader.IsDBNull(reader.GetOrdinal("IdCentro")))
                            login.IdCentro = Convert.ToInt32(reader["IdCentro"]);
                        if (!reader.IsDBNull(reader.GetOrdinal("DescrCentro")))
                            login.DescrizioneCentro = reader["DescrCentro"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("Amministratore")))
                        {
                            // Only -1 grants administrator rights. A 1, or any other non-zero
                            // value, does not, which differs from Disabilitato, where every
                            // non-zero value counts.
                            int amministratore = Convert.ToInt32(reader["Amministratore"]);
                            if (amministratore == -1)
                                login.Amministratore = true;
                        }
                    }
                }
            }
            return login;
        }
        #endregion login

        #region scadenza

        /// <summary>
        /// Returns the confirmation date for a centre and protocol pair, or null when no row exists
        /// or when its DataConferma is NULL. The result alone does not tell these two cases apart.
        /// </summary>
        public DateTime? GetDataConferma(int idCentro, int idProt)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT DataConferma FROM ProtocolliCentriExt WHERE IdCentro = :IdCentro AND IdProt = :IdProt";

                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;
                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProt;

                object obj = command.ExecuteScalar();

                // ExecuteScalar returns null for no row and DBNull.Value for a NULL column, so
                // both checks are needed before converting; Convert.ToDateTime on DBNull would
                // throw.
                if (obj != null && obj != DBNull.Value)
                    return Convert.ToDateTime(obj);
                else
                    return null;
            }
        }

        /// <summary>
        /// Creates the pair's row with DataInput and DataConferma both set to the current local
        /// time, and returns 1 on success. Once the primary key exists, a second insert for the
        /// same pair throws.
        /// </summary>
        public int InsertDataConferma(int idCentro, int idProt)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "INSERT INTO ProtocolliCentriExt (IdCentro, IdProt, DataInput, DataConferma) VALUES (:IdCentro, :IdProt, :DataInput, :DataConferma)";

                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;
                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProt;
                // DateTime.Now is read twice, so DataInput and DataConferma can differ slightly.
                command.Parameters.Add(":DataInput", OracleType.DateTime).Value = DateTime.Now;
                command.Parameters.Add(":DataConferma", OracleType.DateTime).Value = DateTime.Now;

                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Refreshes only DataConferma and leaves DataInput as the insert set it. It returns 0 when
        /// the pair has no row, which a caller can use to choose InsertDataConferma instead.
        /// </summary>
        public int UpdateDataConferma(int idCentro, int idProt)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "UPDATE ProtocolliCentriExt SET DataConferma = :DataConferma WHERE IdCentro = :IdCentro AND IdProt = :IdProt";

                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;
                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProt;
                command.Parameters.Add(":DataConferma", OracleType.DateTime).Value = DateTime.Now;

                return command.ExecuteNonQuery();
            }
        }
        #endregion scadenza

        #region esportazione

        #region pazienti

        /// <summary>
        /// Lists a centre's active patients: those not deleted, with StatoCart 0 or NULL, and with
        /// a positive IdAna. Text fields are trimmed except Sesso. A NULL optional column leaves
        /// its Paziente field at the default. There is no ORDER BY, so the list order is whatever
        /// the database returns.
        /// </summary>
        public List<Paziente> GetPazienti(int idCentro)
        {
            List<Paziente> pazienti = new List<Paziente>();

            Paziente paziente = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;

                command.CommandText = "SELECT AnagDati.IdAna, AnagDati.Cognome, AnagDati.Nome, AnagDati.Sesso, AnagDati.DDN, AnagDati.CodFiscale, AnagDati.LuogoNascita, AnagDati.TelPers ";
                command.CommandText += "FROM AnagDati ";
                command.CommandText += "WHERE IdCentro = :IdCentro AND Deleted = 0 AND (StatoCart = 0 OR StatoCart IS NULL) AND IdAna > 0";

                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        paziente = new Paziente();

                        paziente.IdAna = Convert.ToInt32(reader["IdAna"]);
                        paziente.Cognome = reader["Cognome"].ToString().Trim();
                        paziente.Nome = reader["Nome"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("Sesso")))
                            paziente.Sesso = reader["Sesso"].ToString();
                        if (!reader.IsDBNull(reader.GetOrdinal("DDN")))
                            paziente.Ddn = (DateTime)reader["DDN"];
                        if (!reader.IsDBNull(reader.GetOrdinal("CodFiscale")))
                            paziente.CodFiscale = reader["CodFiscale"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("LuogoNascita")))
                            paziente.LuogoNascita = reader["LuogoNascita"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("TelPers")))
                            paziente.Cellulare = reader["TelPers"].ToString().Trim();
                        pazienti.Add(paziente);
                    }
                }
            }
            return pazienti;
        }

        /// <summary>
        /// Only the first row of the newest-first ordering is read. If the latest anamnesis row has
        /// a NULL TipoDiabete, the result is null even when older rows hold a value, and rows
        /// sharing the newest date come back in a database-chosen order.
        /// </summary>
        public int? GetUltimoTipoDiab(int idAna)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT TipoDiabete ";
                command.CommandText += "FROM AnamnesiDiabetologica ";
                command.CommandText += "WHERE AnamnesiDiabetologica.IdAna = :IdAna ";
                command.CommandText += "ORDER BY Data DESC";

                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;

                object obj = command.ExecuteScalar();

                if (obj != null && obj != DBNull.Value)
                    return Convert.ToInt32(obj);
                else
                    return null;
            }
        }

        /// <summary>
        /// Picks the newest row among the two value ids. On the same date the higher IdValore wins;
        /// both ids are negative, so -231 comes before -1651. If that newest row has a NULL Valore,
        /// null is returned and older rows are not examined.
        /// </summary>
        public Esame GetUltimoHbA1c(int idAna)
        {
            Esame esame = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT ValoriNumDati.Data, ValoriNumDati.Valore, ValoriNumDati.IdValore ";
                command.CommandText += "FROM ValoriNumDati ";
                command.CommandText += "WHERE ValoriNumDati.IdAna = :IdAna AND (IdValore = -231 OR IdValore = -1651) ";                   // HbA1C o HbA1CV2
                command.CommandText += "ORDER BY ValoriNumDati.Data DESC, ValoriNumDati.IdValore DESC";

                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The result keeps IdValore, so the caller can tell which of the two ids
                        // supplied the value.
                        if (reader["Valore"] != DBNull.Value)
                        {
                            esame = new Esame();
                            esame.IdValore = Convert.ToInt32(reader["IdValore"]);
                            esame.DataEsame = Convert.ToDateTime(reader["Data"]);
                            esame.Valore = Convert.ToDouble(reader["Valore"]);
                        }
                    }
                }
            }
            return esame;
        }

        /// <summary>
        /// Same newest-row lookup for a single IdValore chosen by the caller. IdValore is not
        /// copied into the Esame. With no tie-breaker, two rows on the same date yield a
        /// database-chosen one. A NULL newest Valore gives null.
        /// </summary>
        public Esame GetUltimoEsame(int idAna, int idValore)
        {
            Esame esame = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT ValoriNumDati.Data, ValoriNumDati.Valore ";
                command.CommandText += "FROM ValoriNumDati ";
                command.CommandText += "WHERE ValoriNumDati.IdAna = :IdAna AND ValoriNumDati.IdValore = :IdValore ";
                command.CommandText += "ORDER BY ValoriNumDati.Data DESC";

                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;
                command.Parameters.Add(":IdValore", OracleType.Int32).Value = idValore;

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        if (reader["Valore"] != DBNull.Value)
                        {
                            esame = new Esame();
                            esame.DataEsame = Convert.ToDateTime(reader["Data"]);
                            esame.Valore = Convert.ToDouble(reader["Valore"]);
                        }
                    }
                }
            }
            return esame;
        }

        /// <summary>
        /// Same pattern as GetUltimoHbA1c over six ids. Ties on Data go to the highest IdValore, so
        /// -297 wins over -808, then -1348, -1368, -1369 and -1820. A NULL Valore in the newest row
        /// gives null.
        /// </summary>
        public Esame GetUltimoEgfr(int idAna)
        {
            Esame esame = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT ValoriNumDati.Data, ValoriNumDati.Valore, ValoriNumDati.IdValore ";
                command.CommandText += "FROM ValoriNumDati ";
                command.CommandText += "WHERE ValoriNumDati.IdAna = :IdAna AND IdValore IN (-297, -1368, -1369, -1820, -1348, -808) ";          // EGFR
                command.CommandText += "ORDER BY ValoriNumDati.Data DESC, ValoriNumDati.IdValore DESC";

                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        if (reader["Valore"] != DBNull.Value)
                        {
                            esame = new Esame();
                            esame.IdValore = Convert.ToInt32(reader["IdValore"]);
                            esame.DataEsame = Convert.ToDateTime(reader["Data"]);
                            esame.Valore = Convert.ToDouble(reader["Valore"]);
                        }
                    }
                }
            }
            return esame;
        }
        #endregion pazienti

        #region schedecodifcehdati

        /// <summary>
        /// True when the patient has at least one SchedeCodificheDati row whose IdCodice is in the
        /// fixed list. The codes are only matched here, not interpreted.
        /// </summary>
        public bool CheckSchedeCodificheDati(int idAna)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;

                command.CommandText = "SELECT 1 FROM SchedeCodificheDati WHERE IdAna = :IdAna AND IdCodice IN (-3028, -3029, -3030, -3031, -3032, -3033, -3034, -3035, -3039, -3040, -3044)";
                
                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;

                // The selected column is the literal 1 and never NULL, so a null from
                // ExecuteScalar can only mean that no row matched.
                bool result = (command.ExecuteScalar() != null);

                return result;
            }
        }
        #endregion schedecodifcehdati

        #region farmaci

        /// <summary>
        /// True when the patient has any FarmaciDatiDescr row within the day range. If dataA falls
        /// on a day before dataDa, the range is empty and the result is false.
        /// </summary>
        public bool CheckFarmaciDatiDescr(int idAna, DateTime dataDa, DateTime dataA)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;

                command.CommandText = "SELECT 1 ";
                command.CommandText += "FROM FarmaciDatiDescr ";
                command.CommandText += "WHERE (FarmaciDatiDescr.IdAna = :IdAna) AND (FarmaciDatiDescr.Data >= :DataDa) ";
                command.CommandText += " AND (FarmaciDatiDescr.Data < :DataA)";

                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;
                // Whole days: from dataDa at 00:00 up to the midnight that ends dataA's day, so a row
                // at 10 March 09:00 counts for dataA 10 March.
                command.Parameters.Add(":DataDa", OracleType.DateTime).Value = dataDa.Date;
                // For a dataA on the last representable day, AddDays(1) throws
                // ArgumentOutOfRangeException before the query runs.
                command.Parameters.Add(":DataA", OracleType.DateTime).Value = dataA.Date.AddDays(1);

                bool result = (command.ExecuteScalar() != null);

                return result;
            }
        }
        #endregion farmaci

        #region protocolliDati

        /// <summary>
        /// Removes one patient's enrolment in a protocol and returns the rows deleted, which is 0
        /// when the patient was not enrolled.
        /// </summary>
        public int DeleteProtocolliDati(int idAna, int idProt)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "DELETE FROM ProtocolliDati WHERE IdAna = :IdAna AND IdProt = :IdProt";
                
                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;
                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProt;

                return command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Removes the protocol enrolment of every patient whose AnagDati row belongs to the
        /// centre, deleted or closed patients included, and returns the row count. The arguments
        /// are idProt then idCentro, the protocol first, whereas DeleteProtocolliDati takes it
        /// second.
        /// </summary>
        public int DeleteProtocolliDatiPerCentro(int idProt, int idCentro)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "DELETE FROM ProtocolliDati WHERE IdProt = :IdProt AND IdAna IN (SELECT IdAna FROM AnagDati WHERE IdCentro = :IdCentro)";

                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProt;
                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;

                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Enrols a patient with DataInizio at today's midnight and DataInput at the current time,
        /// recording idLogin as the author, and returns the affected row count. Nothing here checks
        /// for an existing enrolment, so whether a repeat fails depends on the table's constraints.
        /// </summary>
        public int InsertProtocolliDati(int idAna, int idLogin, int idProt)
        {
            int result;
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "INSERT INTO ProtocolliDati (IdAna, IdProt, DataInizio, IdLoginInput, DataInput) VALUES (:IdAna, :IdProt, :DataInizio, :IdLoginInput, :DataInput)";

                command.Parameters.Add(":IdAna", OracleType.Int32).Value = idAna;
                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProt;
                command.Parameters.Add(":DataInizio", OracleType.DateTime).Value = DateTime.Now.Date;
                command.Parameters.Add(":IdLoginInput", OracleType.Int32).Value = idLogin;
                command.Parameters.Add(":DataInput", OracleType.DateTime).Value = DateTime.Now;

                result = command.ExecuteNonQuery();
            }

            return result;
        }

        /// <summary>
        /// Lists a centre's patients enrolled in the protocol, narrowed by the optional filters and
        /// sorted by surname, then name. It applies no Deleted or StatoCart filter, unlike
        /// GetPazienti. The join yields one row per matching ProtocolliDati row, so a patient
        /// enrolled twice appears twice.
        /// </summary>
        public List<Paziente> GetPazientiArruolati(int idCentro, string cognome, string nome, string sesso, int idProt)
        {
            List<Paziente> pazienti = new List<Paziente>();

            Paziente paziente = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;

                command.CommandText = "SELECT AnagDati.IdAna, AnagDati.Cognome, AnagDati.Nome, AnagDati.Sesso, AnagDati.DDN, AnagDati.CodFiscale, AnagDati.LuogoNascita, AnagDati.TelPers ";
                command.CommandText += "FROM AnagDati ";
                command.CommandText += "INNER JOIN ProtocolliDati ON AnagDati.IdAna = ProtocolliDati.IdAna AND ProtocolliDati.IdProt = :IdProt ";
                command.CommandText += "WHERE AnagDati.IdCentro = :IdCentro ";

                command.Parameters.Add(":IdProt", OracleType.Int32).Value = idProt;
                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;

                // A null or blank filter is skipped. A given surname becomes a case-insensitive
                // prefix match; for example, " ros " turns into "ROS%" and matches ROSSI and
                // Rossetti. Any % or _ typed by the user also acts as a wildcard.
                if (cognome != null && cognome.Trim() != string.Empty)
                {
                    command.Parameters.Add(":Cognome", OracleType.Char).Value = cognome.Trim().ToUpper() + "%";
                    command.CommandText += " AND UPPER(AnagDati.Cognome) LIKE :Cognome";
                }

                if (nome != null && nome.Trim() != string.Empty)
                {
                    command.Parameters.Add(":Nome", OracleType.Char).Value = nome.Trim().ToUpper() + "%";
                    command.CommandText += " AND UPPER(AnagDati.Nome) LIKE :Nome";
                }

                if (sesso != null && sesso.Trim() != string.Empty)
                {
                    // Sesso is compared exactly as passed, neither trimmed nor upper-cased, so "m"
                    // or " M" matches only a stored value spelled the same way.
                    command.Parameters.Add(":Sesso", OracleType.VarChar).Value = sesso;
                    command.CommandText += " AND AnagDati.Sesso = :Sesso";
                }

                // Appended after every optional filter, so ORDER BY always ends the statement
                // whichever filters were added.
                command.CommandText += " ORDER BY AnagDati.Cognome, AnagDati.Nome";

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        paziente = new Paziente();

                        paziente.IdAna = Convert.ToInt32(reader["IdAna"]);
                        paziente.Cognome = reader["Cognome"].ToString().Trim();
                        paziente.Nome = reader["Nome"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("Sesso")))
                            paziente.Sesso = reader["Sesso"].ToString();
                        if (!reader.IsDBNull(reader.GetOrdinal("DDN")))
                            paziente.Ddn = (DateTime)reader["DDN"];
                        if (!reader.IsDBNull(reader.GetOrdinal("CodFiscale")))
                            paziente.CodFiscale = reader["CodFiscale"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("LuogoNascita")))
                            paziente.LuogoNascita = reader["LuogoNascita"].ToString().Trim();
                        if (!reader.IsDBNull(reader.GetOrdinal("TelPers")))
                            paziente.Cellulare = reader["TelPers"].ToString().Trim();
                        pazienti.Add(paziente);
                    }
                }
            }
            return pazienti;
        }
        #endregion protocolliDati
        #endregion esportazione

        #region contatore

        /// <summary>
        /// Probe for the ProtocolloRadarCount table, built like the other existence checks. Any
        /// error, including a closed connection, is read as the table being absent.
        /// </summary>
        public bool CheckProtocolloRadarCountExist()
        {
            bool result;
            try
            {
                using (OracleCommand command = new OracleCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.Connection = conn;
                    command.CommandText = "SELECT 1 FROM ProtocolloRadarCount WHERE 1=0";

                    command.ExecuteScalar();

                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Creates the counter table with one row per centre, keyed by IdCentro. Every counter and
        /// DataUltimoArruolamento is NOT NULL, so each insert must supply all of them. It throws if
        /// the table already exists.
        /// </summary>
        public void ProtocolloRadarCountCreate()
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "CREATE TABLE ProtocolloRadarCount (IdCentro int NOT NULL PRIMARY KEY, Eta int NOT NULL, Diabete int NOT NULL, DiabeteNull int NOT NULL, HbA1c int NOT NULL, HbA1cNull int NOT NULL, HbA1cObsoleto int NOT NULL, Bmi int NOT NULL, BmiNull int NOT NULL, BmiObsoleto int NOT NULL, Sistolica int NOT NULL, SistolicaNull int NOT NULL, SistolicaObsoleto int NOT NULL, Egfr int NOT NULL, EgfrNull int NOT NULL, EgfrObsoleto int NOT NULL, ClassificazioniCuore int NOT NULL, ScoreQ int NOT NULL, DataUltimoArruolamento date NOT NULL)";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes every Contatore field as a single row. Because IdCentro is the primary key, a
        /// centre that already has a row must first be cleared with DeleteProtocolloRadarCount, or
        /// this insert throws.
        /// </summary>
        public int InsertProtocolloRadarCount(Contatore contatore)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "INSERT INTO ProtocolloRadarCount (IdCentro, Eta, Diabete, DiabeteNull, HbA1c, HbA1cNull, HbA1cObsoleto, Bmi, BmiNull, BmiObsoleto, Sistolica, SistolicaNull, SistolicaObsoleto, Egfr, EgfrNull, EgfrObsoleto, ClassificazioniCuore, ScoreQ, DataUltimoArruolamento) VALUES (:IdCentro, :Eta, :Diabete, :DiabeteNull, :HbA1c, :HbA1cNull, :HbA1cObsoleto, :Bmi, :BmiNull, :BmiObsoleto, :Sistolica, :SistolicaNull, :SistolicaObsoleto, :Egfr, :EgfrNull, :EgfrObsoleto, :ClassificazioniCuore, :ScoreQ, :DataUltimoArruolamento)";

                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = contatore.idCentro;
                command.Parameters.Add(":Eta", OracleType.Int32).Value = contatore.eta;
                command.Parameters.Add(":Diabete", OracleType.Int32).Value = contatore.diabete;
                command.Parameters.Add(":DiabeteNull", OracleType.Int32).Value = contatore.diabeteNull;
                command.Parameters.Add(":HbA1c", OracleType.Int32).Value = contatore.hba1c;
                command.Parameters.Add(":HbA1cNull", OracleType.Int32).Value = contatore.hba1cNull;
                command.Parameters.Add(":HbA1cObsoleto", OracleType.Int32).Value = contatore.hba1cObsoleto;
                command.Parameters.Add(":Bmi", OracleType.Int32).Value = contatore.bmi;
                command.Parameters.Add(":BmiNull", OracleType.Int32).Value = contatore.bmiNull;
                command.Parameters.Add(":BmiObsoleto", OracleType.Int32).Value = contatore.bmiObsoleto;
                command.Parameters.Add(":Sistolica", OracleType.Int32).Value = contatore.sistolica;
                command.Parameters.Add(":SistolicaNull", OracleType.Int32).Value = contatore.sistolicaNull;
                command.Parameters.Add(":SistolicaObsoleto", OracleType.Int32).Value = contatore.sistolicaObsoleto;
                command.Parameters.Add(":Egfr", OracleType.Int32).Value = contatore.egfr;
                command.Parameters.Add(":EgfrNull", OracleType.Int32).Value = contatore.egfrNull;
                command.Parameters.Add(":EgfrObsoleto", OracleType.Int32).Value = contatore.egfrObsoleto;
                command.Parameters.Add(":ClassificazioniCuore", OracleType.Int32).Value = contatore.classificazioniCuore;
                command.Parameters.Add(":ScoreQ", OracleType.Int32).Value = contatore.scoreQ;
                command.Parameters.Add(":DataUltimoArruolamento", OracleType.DateTime).Value = contatore.dataUltimoArruolamento;

                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the centre's counter row and returns 0 when none existed, so it can run
        /// unconditionally before an insert.
        /// </summary>
        public int DeleteProtocolloRadarCount(int idCentro)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "DELETE FROM ProtocolloRadarCount WHERE IdCentro = :IdCentro";

                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;

                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads the centre's counter row into a new Contatore, or returns null when none exists.
        /// idCentro is not assigned from the row, so the returned object's idCentro is left as
        /// Contatore initialises it. The conversions have no NULL checks, which relies on the NOT
        /// NULL columns of the table.
        /// </summary>
        public Contatore GetProtocolloRadarCount(int idCentro)
        {
            Contatore contatore = null;

            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "SELECT Eta, Diabete, DiabeteNull, HbA1c, HbA1cNull, HbA1cObsoleto, Bmi, BmiNull, BmiObsoleto, Sistolica, ";
                command.CommandText += "SistolicaNull, SistolicaObsoleto, Egfr, EgfrNull, EgfrObsoleto, ClassificazioniCuore, ScoreQ, DataUltimoArruolamento ";
                command.CommandText += "FROM ProtocolloRadarCount WHERE IdCentro = :IdCentro";

                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;

                using (OracleDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {                        
                        contatore = new Contatore();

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

        /// <summary>
        /// Stores the trimmed radar code for a centre and returns the affected row count, which is
        /// 0 when no centre has that id. It needs the column added by CampoCentroCodiceRadarCreate.
        /// A null codiceRadar throws at Trim, and a code longer than 30 characters after trimming
        /// is rejected by the varchar2(30) column.
        /// </summary>
        public int UpdateCodiceRadar(string codiceRadar, int idCentro)
        {
            using (OracleCommand command = new OracleCommand())
            {
                command.CommandType = CommandType.Text;
                command.Connection = conn;
                command.CommandText = "UPDATE Centri SET CodiceRadar = :CodiceRadar WHERE IdCentro = :IdCentro";

                command.Parameters.Add(":CodiceRadar", OracleType.VarChar).Value = codiceRadar.Trim();
                command.Parameters.Add(":IdCentro", OracleType.Int32).Value = idCentro;

                return command.ExecuteNonQuery();
            }
        }
        #endregion contatore
    }
}
