// Stand-in (stubs/DirectoryServices) for System.DirectoryServices (Windows only): DirectoryEntry,
// DirectorySearcher and SearchResult as CymeDor calls them, over LDAP (LdapSession).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        public string Path { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        // Binding checks the credentials, as ADSI does when the native object is first asked for.
        public object NativeObject
        {
            get { using (Open(out _)) return this; }
        }

        // Binds to LDAP://host[:port]/dn with Username/Password; a bare account name is looked up by
        // sAMAccountName under dn. Failures are thrown the way ADSI reports them.
        internal LdapSession Open(out string baseDn)
        {
            string rest = (Path ?? "").Substring((Path ?? "").IndexOf("://", StringComparison.Ordinal) + 3);
            int slash = rest.IndexOf('/');
            var session = LdapSession.Open(slash < 0 ? rest : rest.Substring(0, slash));
            try
            {
                if (session.Bind(null, null) == LdapSession.ServerDown)
                    throw new COMException("The server is not operational.", LdapSession.ServerNotOperational);
                baseDn = session.BaseOf(slash < 0 ? null : rest.Substring(slash + 1));
                if (string.IsNullOrEmpty(Username))
                    return session;
                string dn = Username;
                if (!dn.Contains("="))
                {
                    var found = session.Search(baseDn, $"(sAMAccountName={LdapSession.Escape(Username)})", new[] { "1.1" });
                    if (found.Count == 0)
                        throw DirectoryServicesCOMException.LogonFailure(0x525);
                    dn = found[0].Dn;
                }
                int rc = session.Bind(dn, Password);
                if (rc == LdapSession.ServerDown)
                    throw new COMException("The server is not operational.", LdapSession.ServerNotOperational);
                if (rc != LdapSession.Success)
                    throw DirectoryServicesCOMException.LogonFailure(0x52e);
                return session;
            }
            catch
            {
                session.Dispose();
                throw;
            }
        }

        public void Dispose() { }
    }

    public class DirectoryServicesCOMException : COMException
    {
        private DirectoryServicesCOMException(string message, int errorCode, int extendedError, string extendedMessage)
            : base(message, errorCode)
        {
            ExtendedError = extendedError;
            ExtendedErrorMessage = extendedMessage;
        }

        public int ExtendedError { get; }
        public string ExtendedErrorMessage { get; }

        // A refused bind, with the sub-code written the way Active Directory writes it ("..., data 52e, ...").
        internal static DirectoryServicesCOMException LogonFailure(int subCode) =>
            new DirectoryServicesCOMException("The user name or password is incorrect.", unchecked((int)0x8007052E), 49,
                $"80090308: LdapErr: comment: AcceptSecurityContext error, data {subCode:x}, v0");
    }

    public class DirectorySearcher
    {
        private readonly DirectoryEntry searchRoot;

        public DirectorySearcher(DirectoryEntry searchRoot) { this.searchRoot = searchRoot; }

        public string Filter { get; set; } = "(objectClass=*)";
        public StringCollection PropertiesToLoad { get; } = new StringCollection();

        // The first entry under the search root that matches Filter, or null.
        public SearchResult FindOne()
        {
            using (var session = searchRoot.Open(out string baseDn))
            {
                string[] attributes = PropertiesToLoad.Count == 0 ? null : PropertiesToLoad.Cast<string>().ToArray();
                var found = session.Search(baseDn, Filter, attributes);
                return found.Count == 0 ? null : new SearchResult(found[0]);
            }
        }
    }

    public class SearchResult
    {
        internal SearchResult(LdapRecord record) { Properties = new ResultPropertyCollection(record); }

        public ResultPropertyCollection Properties { get; }
    }

    public class ResultPropertyCollection
    {
        private readonly LdapRecord record;

        internal ResultPropertyCollection(LdapRecord record) { this.record = record; }

        // The entry's values of the attribute (none when it has no such attribute).
        public ResultPropertyValueCollection this[string name] =>
            new ResultPropertyValueCollection(record.Values(name).Cast<object>().ToList());
    }

    public class ResultPropertyValueCollection : ReadOnlyCollection<object>
    {
        internal ResultPropertyValueCollection(IList<object> values) : base(values) { }
    }
}
