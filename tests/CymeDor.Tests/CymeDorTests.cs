/*
 * Runs the three login entry points of CymeDor against a live directory. Each takes one string of
 * user~password~server-part fields and answers "OK", "OK|" with a profile, or "KO|code|message".
 * Ad is a server part with an empty backup server, a domain, a base DN, a required group, a
 * profile base and ^-separated profiles. OpenLdap carries only servers, domain and base DN. The
 * expected codes and messages are the exact strings the methods return.
 */
using Xunit;

namespace CymeDor.Tests
{
    // Against slapd started by stubs/ldap/start.sh with tests/ldap/entries.ldif (password "secret").
    public class CymeDorTests
    {
        const string Ad = "127.0.0.1:389||example|dc=example,dc=org|cymedor|ou=profili,dc=example,dc=org|cn=medico^cn=infermiere";
        const string OpenLdap = "127.0.0.1:389||example|ou=people,dc=example,dc=org";

        [Fact]
        public void ParameterErrors()
        {
            // The codes grow as the input gets further: empty input, then empty user, then an
            // empty or missing password, then an empty server part, then a server part LoginLDAP
            // cannot use.
            Assert.StartsWith("KO|-1|", new CymeDor().LoginLDAP(""));
            Assert.StartsWith("KO|-2|", new CymeDor().LoginLDAP("~secret~" + Ad));
            Assert.StartsWith("KO|-3|", new CymeDor().LoginLDAP("mrossi~~" + Ad));
            Assert.StartsWith("KO|-3|", new CymeDor().LoginLDAP("mrossi"));
            Assert.StartsWith("KO|-3|", new CymeDor().LoginLDAPPlus("mrossi"));
            Assert.StartsWith("KO|-3|", new CymeDor().LoginOpenLDAP("mrossi"));
            Assert.StartsWith("KO|-4|", new CymeDor().LoginLDAP("mrossi~secret~"));
            Assert.StartsWith("KO|-5|", new CymeDor().LoginLDAP("mrossi~secret~|127.0.0.1:389|example|dc=example,dc=org"));
        }

        [Fact]
        public void LoginOpenLDAP_GoodPassword_IsOK()
        {
            Assert.Equal("OK", new CymeDor().LoginOpenLDAP("mrossi~secret~" + OpenLdap));
        }

        [Fact]
        public void LoginOpenLDAP_WrongPassword_And_BackupServer()
        {
            Assert.Equal("KO|-100|The supplied credential is invalid.", new CymeDor().LoginOpenLDAP("mrossi~wrong~" + OpenLdap));
            // Port 1 does not answer, so this OK can only come from the second, backup server in
            // the server part.
            Assert.Equal("OK", new CymeDor().LoginOpenLDAP("mrossi~secret~127.0.0.1:1|127.0.0.1:389|example|ou=people,dc=example,dc=org"));
        }

        [Fact]
        public void LoginLDAP_GoodPassword_IsOK()
        {
            Assert.Equal("OK", new CymeDor().LoginLDAP("mrossi~secret~" + Ad));
        }

        [Fact]
        public void LoginLDAPPlus_GoodPassword_ReadsProfile()
        {
            // PROFILO carries the matched profile followed by ^. Attributes the account lacks
            // still appear as empty fields, as the CF^ and EMAIL^ of the later test show.
            Assert.Equal("OK|NOME^Mario|COGNOME^Rossi|FULLNAME^Mario Rossi|CF^RSSMRA80A01H501U|EMAIL^mario.rossi@example.org|PROFILO^cn=medico^|",
                new CymeDor().LoginLDAPPlus("mrossi~secret~" + Ad));
        }

        [Fact]
        public void LoginLDAPPlus_ReadsTheProfileOfEachLoginByAccountName()
        {
            // One instance serves all three logins, so what is read for one login must not carry
            // over to the next. The refused login in between gets its own -21, and the third login
            // gets its own profile.
            var cymeDor = new CymeDor();
            Assert.StartsWith("OK|", cymeDor.LoginLDAPPlus("mrossi~secret~" + Ad));
            Assert.StartsWith("KO|-21|", cymeDor.LoginLDAPPlus("lbianchi~secret~" + Ad));
            Assert.Equal("OK|NOME^Anna|COGNOME^Neri|FULLNAME^Anna Neri|CF^|EMAIL^|PROFILO^cn=infermiere^|",
                cymeDor.LoginLDAPPlus("aneri~secret~" + Ad));
        }

        [Fact]
        public void LoginLDAP_RefusedLogins()
        {
            // The same wrong password gives a different answer per entry point: -20 here, -99 from
            // LoginLDAPPlus, and -100 with the server's text from LoginOpenLDAP. Likewise, an
            // account outside the group gets -11 from LoginLDAP but -21 from LoginLDAPPlus.
            Assert.Equal("KO|-20|Password non valida", new CymeDor().LoginLDAP("mrossi~wrong~" + Ad));
            Assert.Equal("KO|-99|Credenziali non valide", new CymeDor().LoginLDAPPlus("mrossi~wrong~" + Ad));
            Assert.Equal("KO|-12|Login non trovato", new CymeDor().LoginLDAP("nessuno~secret~" + Ad));
            Assert.Equal("KO|-12|Utente non trovato", new CymeDor().LoginLDAPPlus("nessuno~secret~" + Ad));
            Assert.Equal("KO|-14|Utente disabilitato", new CymeDor().LoginLDAP("gverdi~secret~" + Ad));
            Assert.Equal("KO|-11|L'utente non appartiene al gruppo AD 'cymedor'", new CymeDor().LoginLDAP("lbianchi~secret~" + Ad));
            Assert.StartsWith("KO|-21|", new CymeDor().LoginLDAPPlus("lbianchi~secret~" + Ad));
            // The only server is unreachable and there is no backup, so the connection failure
            // becomes -10.
            Assert.Equal("KO|-10|Server AD errato o non funzionante", new CymeDor().LoginLDAP("mrossi~secret~127.0.0.1:1||example|dc=example,dc=org"));
        }
    }
}
