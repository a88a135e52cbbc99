-- A small sample for trying the program (SQL Server dialect; loaded through stubs/TdsServer).
-- Dates are relative to today. Passwords are stored coded as the program codes them (upper case,
-- each character moved on by 5 + its position): mrossi/nord1 (centre 1), lbianchi/sud2 (centre 2),
-- admin/admin (administrator).
INSERT INTO Centri (IdCentro, Descrizione, CodiceLANLETRA) VALUES (1, 'Centro Diabetologico Nord', 'LN01');
INSERT INTO Centri (IdCentro, Descrizione, CodiceLANLETRA) VALUES (2, 'Centro Diabetologico Sud', 'LS02');
INSERT INTO Login (IdLogin, Login, Password, Disabilitato, DataPassword, IdCentro, Amministratore) VALUES (1, 'mrossi', 'TVZM;', 0, DATEADD(day, -10, GETDATE()), 1, 0);
INSERT INTO Login (IdLogin, Login, Password, Disabilitato, DataPassword, IdCentro, Amministratore) VALUES (2, 'lbianchi', 'Y\L;', 0, DATEADD(day, -10, GETDATE()), 2, 0);
INSERT INTO Login (IdLogin, Login, Password, Disabilitato, DataPassword, IdCentro, Amministratore) VALUES (3, 'admin', 'GKURX', 0, DATEADD(day, -10, GETDATE()), 1, -1);
-- Centre 1: Rossi and Verdi can be enrolled; Neri is 80, Gialli has diabetes on record, Blu's HbA1c
-- is two years old, Bruni is deleted. Centre 2: Esposito can be enrolled, Russo's BMI is 24.
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (1, 1, 'Rossi', 'Mario', 'M', DATEADD(year, -60, GETDATE()), 'RSSMRA00A01H501A', 'Roma', '3330000001', 0, 0);
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (2, 1, 'Verdi', 'Anna', 'F', DATEADD(year, -55, GETDATE()), 'VRDNNA00A41H501B', 'Milano', NULL, 0, NULL);
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (3, 1, 'Neri', 'Luca', 'M', DATEADD(year, -80, GETDATE()), NULL, 'Torino', NULL, 0, 0);
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (4, 1, 'Gialli', 'Paola', 'F', DATEADD(year, -50, GETDATE()), NULL, 'Napoli', NULL, 0, 0);
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (5, 1, 'Blu', 'Franco', 'M', DATEADD(year, -65, GETDATE()), NULL, 'Bari', NULL, 0, 0);
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (6, 1, 'Bruni', 'Carla', 'F', DATEADD(year, -58, GETDATE()), NULL, 'Genova', NULL, -1, 0);
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (7, 2, 'Esposito', 'Gennaro', 'M', DATEADD(year, -62, GETDATE()), NULL, 'Napoli', NULL, 0, 0);
INSERT INTO AnagDati (IdAna, IdCentro, Cognome, Nome, Sesso, DDN, CodFiscale, LuogoNascita, TelPers, Deleted, StatoCart) VALUES (8, 2, 'Russo', 'Maria', 'F', DATEADD(year, -45, GETDATE()), NULL, 'Salerno', NULL, 0, 0);
INSERT INTO AnamnesiDiabetologica (IdAna, Data, TipoDiabete) VALUES (4, DATEADD(month, -3, GETDATE()), 2);
-- HbA1c (-231), BMI (-928), fasting value (-685), eGFR (-297), insulin (-673), all of last month.
INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) SELECT IdAna, -231, DATEADD(month, -1, GETDATE()), 7.8 FROM AnagDati WHERE IdAna <> 5;
INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) VALUES (5, -231, DATEADD(year, -2, GETDATE()), 7.8);
INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) SELECT IdAna, -928, DATEADD(month, -1, GETDATE()), 29.5 FROM AnagDati WHERE IdAna <> 8;
INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) VALUES (8, -928, DATEADD(month, -1, GETDATE()), 24);
INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) SELECT IdAna, -685, DATEADD(month, -1, GETDATE()), 150 FROM AnagDati;
INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) SELECT IdAna, -297, DATEADD(month, -1, GETDATE()), 75 FROM AnagDati;
INSERT INTO ValoriNumDati (IdAna, IdValore, Data, Valore) VALUES (2, -673, DATEADD(month, -2, GETDATE()), 20);
INSERT INTO FarmaciDatiDescr (IdAna, Data) SELECT IdAna, DATEADD(month, -2, GETDATE()) FROM AnagDati WHERE IdAna <> 2;
