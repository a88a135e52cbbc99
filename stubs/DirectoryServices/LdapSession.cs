// Stand-in (stubs/DirectoryServices): the LDAP connection under the directory client stand-in.
// Under .NET it goes through the System.DirectoryServices.Protocols package, under Mono (net48)
// through Mono's Novell.Directory.Ldap.
using System.Collections.Generic;
using System.Linq;
#if NETFRAMEWORK
using Novell.Directory.Ldap;
#else
using System.DirectoryServices.Protocols;
using System.Net;
#endif

namespace System.DirectoryServices
{
    internal sealed class LdapRecord
    {
        public string Dn;
        public Dictionary<string, List<string>> Attributes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public List<string> Values(string name) =>
            Attributes.TryGetValue(name, out var v) ? v : new List<string>();

        public long Number(string name) =>
            long.TryParse(Values(name).FirstOrDefault(), out long n) ? n : 0;
    }

    internal sealed class LdapSession : IDisposable
    {
        public const int Success = 0, InvalidCredentials = 49, ServerDown = 81;
        public const int ServerNotOperational = unchecked((int)0x8007203A);

#if NETFRAMEWORK
        private readonly LdapConnection connection = new LdapConnection();
        private readonly string host;
        private readonly int port;

        public LdapSession(string host, int port) { this.host = host; this.port = port; }

        // Binds (anonymously when dn is null) and answers the LDAP result code.
        public int Bind(string dn, string password)
        {
            try
            {
                if (!connection.Connected)
                    connection.Connect(host, port);
                connection.Bind(LdapConnection.Ldap_V3, dn ?? "", password ?? "");
                return Success;
            }
            catch (LdapException e)
            {
                return e.ResultCode == LdapException.CONNECT_ERROR ? ServerDown : e.ResultCode;
            }
        }

        public List<LdapRecord> Search(string baseDn, string filter, string[] attributes, bool baseOnly = false)
        {
            var found = new List<LdapRecord>();
            try
            {
                var results = connection.Search(baseDn, baseOnly ? LdapConnection.SCOPE_BASE : LdapConnection.SCOPE_SUB,
                    filter, attributes, false);
                while (results.hasMore())
                {
                    var entry = results.next();
                    var record = new LdapRecord { Dn = entry.DN };
                    foreach (LdapAttribute a in entry.getAttributeSet())
                        record.Attributes[a.Name] = a.StringValueArray.ToList();
                    found.Add(record);
                }
            }
            catch (LdapException e) when (e.ResultCode == LdapException.NO_SUCH_OBJECT) { }
            return found;
        }

        public void Dispose() { if (connection.Connected) connection.Disconnect(); }
#else
        private readonly LdapConnection connection;

        public LdapSession(string host, int port)
        {
            connection = new LdapConnection(new LdapDirectoryIdentifier(host, port, true, false));
            connection.SessionOptions.ProtocolVersion = 3;
        }

        // Binds (anonymously when dn is null) and answers the LDAP result code.
        public int Bind(string dn, string password)
        {
            try
            {
                connection.AuthType = dn == null ? AuthType.Anonymous : AuthType.Basic;
                if (dn == null)
                {
                    connection.Credential = null;
                    connection.Bind();
                }
                else
                    connection.Bind(new NetworkCredential(dn, password ?? ""));
                return Success;
            }
            catch (LdapException e)
            {
                return e.ErrorCode;
            }
        }

        public List<LdapRecord> Search(string baseDn, string filter, string[] attributes, bool baseOnly = false)
        {
            var found = new List<LdapRecord>();
            try
            {
                var request = new SearchRequest(baseDn, filter, baseOnly ? SearchScope.Base : SearchScope.Subtree, attributes);
                var response = (SearchResponse)connection.SendRequest(request);
                foreach (SearchResultEntry entry in response.Entries)
                {
                    var record = new LdapRecord { Dn = entry.DistinguishedName };
                    foreach (DirectoryAttribute a in entry.Attributes.Values)
                        record.Attributes[a.Name] = a.GetValues(typeof(string)).Cast<string>().ToList();
                    found.Add(record);
                }
            }
            catch (DirectoryOperationException e) when (e.Response.ResultCode == ResultCode.NoSuchObject) { }
            return found;
        }

        public void Dispose() => connection.Dispose();
#endif

        // "host[:port]", port 389 when none is given.
        public static LdapSession Open(string server)
        {
            string[] hostPort = (server ?? "").Split(':');
            return new LdapSession(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 389);
        }

        // The search base: the given DN, or the first naming context of the root entry.
        public string BaseOf(string dn)
        {
            if (!string.IsNullOrEmpty(dn))
                return dn;
            var root = Search("", "(objectClass=*)", new[] { "namingContexts" }, true);
            return root.Count > 0 ? root[0].Values("namingContexts").FirstOrDefault() ?? "" : "";
        }

        public static string Escape(string value)
        {
            var sb = new Text.StringBuilder();
            foreach (char c in value ?? "")
                sb.Append(c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0' ? "\\" + ((int)c).ToString("x2") : c.ToString());
            return sb.ToString();
        }

        // DNs compared the way the directory does: case and the spaces around , and = do not count.
        public static string Normalize(string dn) =>
            Text.RegularExpressions.Regex.Replace((dn ?? "").ToLowerInvariant(), @"\s*([,=])\s*", "$1");
    }
}
