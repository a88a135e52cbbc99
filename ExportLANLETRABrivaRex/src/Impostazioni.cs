/*
 * Builds the database connection string and database type when the class is constructed. It
 * combines fixed defaults, the Dbserver.dat file in the folder named by General/ProgramPath in
 * ETCS.ini, and further General keys from the same INI. The INI is found as in Form1, under the
 * user profile or else the Windows directory. Dbserver.dat is read line by line by position, and
 * its password and user lines are decoded with Generale.DecodificaPassword. Nothing is caught, so
 * a missing file, a non-numeric value or an unsupported type propagates out of the constructor.
 */
using System;

namespace ExportLANLETRABrivaRex
{
    using System;
    using System.IO;

    class Impostazioni
    {
        internal const int ID_PROTOCOLLO_BRIVAREX = 141;

        /// <summary>
        /// Set only by InitDb. Its form depends on TipoDb and SqlSecurity.
        /// </summary>
        internal string ConnectionString { get; private set; }
        internal int TipoDb { get; private set; }       

        internal Impostazioni()
        {
            this.InitDb();        
        }

        private void InitDb()
        {
            string SERVER_DB = "";
            string NAME_DB = "EtWeb";
            string DBPWD = "PLACEHOLDER_DB_PASSWORD";
            string USER_ID_DB = "UserEtWeb";
            int SqlSecurity = 1;
            string strLocalDir;
            string strDirWindows;
            
            string strPathIni;

            StreamReader DBServer = null;
            int indiceRiga = 0;
            string strRiga;
            strLocalDir = Generale.GetUserProfileDir();
            strDirWindows = Generale.GetWindowsDir();

            strPathIni = "";
            if (strLocalDir == "")
                strPathIni = strDirWindows;
            else
                strPathIni = strLocalDir;

            strPathIni = System.IO.Path.Combine(strPathIni, "ETCS.ini");

            String wwwdir = Generale.LeggiIni("General", "ProgramPath", "", strPathIni);


            try
            {
                DBServer = new StreamReader(System.IO.Path.Combine(wwwdir, "Dbserver.dat"));

                while (DBServer.Peek() > 0)
                {
                    strRiga = DBServer.ReadLine();
                    switch (indiceRiga)
                    {
                        case 1:
                            // int.Parse throws on a blank or non-numeric line. The other cases
                            // instead keep their defaults when the line is empty.
                            this.TipoDb = int.Parse(strRiga);
                            break;
                        case 2:
                            if (!string.IsNullOrEmpty(strRiga))
                                SqlSecurity = int.Parse(strRiga);
                            break;
                        case 3:
                            if (!string.IsNullOrEmpty(strRiga))
                            {
                                DBPWD = Generale.DecodificaPassword(strRiga);
                                if (this.TipoDb == Enum.TipoDB.SQLServer)
                                    DBPWD = "ET_" + DBPWD;
                            }
                            break;

                        case 4:
                            if (!string.IsNullOrEmpty(strRiga))
                                USER_ID_DB = Generale.DecodificaPassword(strRiga);
                            break;

                    }

                    indiceRiga = indiceRiga + 1;

                }

            }
            finally
            {
                if (DBServer != null)
                {
                    DBServer.Close();
                    DBServer.Dispose();
                    DBServer = null;
                }
            }

           

            // Server and database name come from the INI, with . and ETWeb as defaults.
            // SQLSecurity must parse as an integer, or int.Parse throws.
            NAME_DB = Generale.LeggiIni("General", "DbNome", "ETWeb", strPathIni);
            SERVER_DB = Generale.LeggiIni("General", "DbServer", ".", strPathIni);
            SqlSecurity = int.Parse(Generale.LeggiIni("General", "SQLSecurity", "1", strPathIni));

            switch (this.TipoDb)
            {
                // With SqlSecurity 1 the string carries the user and password, e.g.
                // server=S;database=D;uid=U;pwd=ET_P. Any other value uses Windows authentication
                // instead.
                case Enum.TipoDB.SQLServer:
                    //sql Server

                    if (SqlSecurity == 1)
                    {
                        this.ConnectionString = "server=" + SERVER_DB + ";database=" + NAME_DB + ";uid=" + USER_ID_DB + ";pwd=" + DBPWD;
                       
                    }
                    else
                    {

                        this.ConnectionString = "server=" + SERVER_DB + ";database=" + NAME_DB + ";Integrated Security=SSPI;";
                       
                    }

                    break;
                // Oracle uses the server value as Data Source and leaves the database name out.
                case Enum.TipoDB.Oracle:
                    //oracle
				this.ConnectionString = "Data Source=" + SERVER_DB + ";User ID=" + USER_ID_DB + ";Password=" + DBPWD + ";";
                   
                    break;
                // Any type not matched above makes construction fail with this exception.
                default:
                    throw new Exception("Tipo database " + this.TipoDb.ToString() + " non supportato");
        
            }




        }


    }
}
