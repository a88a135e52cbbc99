-- The tables ExportLANLETRABrivaRex reads and does not create, with the columns its DB classes use
-- (SQL Server dialect; loaded through stubs/TdsServer). The program itself adds ProtocolliCentriExt,
-- ProtocolloRadarCount and Centri.CodiceRadar at start-up.
CREATE TABLE Centri (IdCentro int NOT NULL PRIMARY KEY, Descrizione varchar(100) NULL, CodiceLANLETRA varchar(20) NULL);
CREATE TABLE Login (IdLogin int NOT NULL PRIMARY KEY, Login varchar(50) NOT NULL, Password varchar(50) NULL, Disabilitato smallint NULL, DataPassword datetime NULL, IdCentro int NULL, Amministratore smallint NULL);
CREATE TABLE ImpostazioniModuli (IdFunzione int NOT NULL, IdCentro int NOT NULL, IdScelta smallint NULL, ValoreSTR varchar(255) NULL);
CREATE TABLE Protocolli (IdProt int NOT NULL PRIMARY KEY, Descrizione varchar(100) NULL, Visibile smallint NULL);
CREATE TABLE ProtocolliDati (IdAna int NOT NULL, IdProt int NOT NULL, DataInizio smalldatetime NULL, IdLoginInput int NULL, DataInput smalldatetime NULL);
CREATE TABLE AnagDati (IdAna int NOT NULL PRIMARY KEY, IdCentro int NOT NULL, Cognome varchar(50) NULL, Nome varchar(50) NULL, Sesso char(1) NULL, DDN datetime NULL, CodFiscale varchar(16) NULL, LuogoNascita varchar(50) NULL, TelPers varchar(30) NULL, Deleted smallint NOT NULL, StatoCart smallint NULL);
CREATE TABLE AnamnesiDiabetologica (IdAna int NOT NULL, Data datetime NULL, TipoDiabete int NULL);
CREATE TABLE ValoriNumDati (IdAna int NOT NULL, IdValore int NOT NULL, Data datetime NULL, Valore float NULL);
CREATE TABLE SchedeCodificheDati (IdAna int NOT NULL, IdCodice int NOT NULL);
CREATE TABLE FarmaciDatiDescr (IdAna int NOT NULL, Data datetime NULL);
