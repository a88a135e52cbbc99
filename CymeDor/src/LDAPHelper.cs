/*
 * Wraps one System.DirectoryServices.Protocols connection to a single LDAP server for a credential
 * check: the constructor fixes host, port, authentication type and credentials with protocol
 * version 3, and Connect performs the bind.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Net;

namespace CymeDor
{
    public class LDAPHelper
    {
        #region [PRIVATE MEMBERS]
        private readonly LdapConnection ldapConnection;
        #endregion
        private const int SERVER_NON_OPERATIVO = 81;

        public LDAPHelper(string server, int portNumber, AuthType authType, string login, string password)
        {
            var identifier = new LdapDirectoryIdentifier(server, portNumber, true, false);
            var credential = new NetworkCredential(login, password);
            ldapConnection = new LdapConnection(identifier, credential)
            {
                AuthType = authType
            };
            ldapConnection.SessionOptions.ProtocolVersion = 3;
        }

        public int Connect()
        {
            try
            {
                ldapConnection.Bind();
                return 1;
            }
            catch (LdapException ldEx)
            {
                // Error 81 becomes -10, the value LoginOpenLDAP reads as a down server before it
                // tries the backup; every other LdapException propagates.
                if (ldEx.ErrorCode == SERVER_NON_OPERATIVO)
                    return -10;
                throw ldEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
