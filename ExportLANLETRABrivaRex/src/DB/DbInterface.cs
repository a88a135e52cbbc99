/*
 * Declares the data-access operations the exporter needs: opening and closing a connection,
 * checking for and creating schema objects such as the external-protocol table, the counter table
 * and the radar-code field, and reading or writing centres, logins, confirmation dates, patients,
 * exam values and protocol enrolments. Only signatures appear here, so behaviour comes from the
 * implementing classes.
 */
using System;
using System.Collections.Generic;

namespace ExportLANLETRABrivaRex.DB
{
    interface DbInterface
    {
        void OpenConnection();

        void CloseConnection();
        #region ProtocolliCentriExt
        /// <summary>
        /// Schema setup is split into steps: a bool existence check, then separate methods that
        /// create the table, its primary key and its foreign keys, plus one that drops it.
        /// </summary>
        bool CheckProtocolliCentriExtExist();
        void ProtocolliCentriCreate();
        void ProtocolliCentriPKCreate();
        void ProtocolliCentriFKCreate();
        void ProtocolliCentriDrop();
        #endregion
        #region Protocolli
        bool CheckExistProtocollo(int idProtocollo);

        int InsertProtocollo(int idProtocollo, string descrizione);
        #endregion
        #region CampoRadar
        bool CheckCodiceRadar();

        void CampoCentroCodiceRadarCreate();
        #endregion
        #region Centri
        List<Centro> GetCentri();
        #endregion
        #region LDAP
        /// <summary>
        /// idCentro is nullable here and in both GetLogin overloads, so a lookup can be made
        /// without naming a centre.
        /// </summary>
        string GetLDAPString(int? idCentro);
        #endregion
        #region Login
        Login GetLogin(string userName, int? idCentro);
        Login GetLogin(string userName, string password, int? idCentro);
        #endregion
        #region DateConf
        /// <summary>
        /// The nullable return lets callers tell a missing confirmation date from a present one;
        /// insert and update are separate calls.
        /// </summary>
        DateTime? GetDataConferma(int idCentro, int idProt);
        int InsertDataConferma(int idCentro, int idProt);
        int UpdateDataConferma(int idCentro, int idProt);
        #endregion
        #region Pazienti
        List<Paziente> GetPazienti(int idCentro);
        #endregion
        #region Esami
        /// <summary>
        /// A nullable result, so a patient may have no diabetes type; the Esame methods return
        /// value id, number and date together.
        /// </summary>
        int? GetUltimoTipoDiab(int idAna);
        Esame GetUltimoHbA1c(int idAna);
        Esame GetUltimoEsame(int idAna, int idValore);
        Esame GetUltimoEgfr(int idAna);
        #endregion

        #region Controllo completo-incompleto
        bool CheckSchedeCodificheDati(int idAna);
        bool CheckFarmaciDatiDescr(int idAna, DateTime dataDa, DateTime dataA);
        #endregion

        #region ProtocolliDati
        int DeleteProtocolliDati(int idAna, int idProt);
        int DeleteProtocolliDatiPerCentro(int idProt, int idCentro);
        int InsertProtocolliDati(int idAna, int idLogin, int idProt);
        #endregion

        #region Ricerca
        List<Paziente> GetPazientiArruolati(int idCentro, string cognome, string nome,
            string sesso, int idProt);
        #endregion

        #region ProtocolliCount
        bool CheckProtocolloRadarCountExist();
        void ProtocolloRadarCountCreate();
        /// <summary>
        /// Insert takes a whole Contatore, while delete and get are keyed only by centre.
        /// </summary>
        int InsertProtocolloRadarCount(Contatore contatore);
        int DeleteProtocolloRadarCount(int idCentro);
        Contatore GetProtocolloRadarCount(int idCentro);
        int UpdateCodiceRadar(string codiceRadar, int idCentro);
        #endregion
    }
}
