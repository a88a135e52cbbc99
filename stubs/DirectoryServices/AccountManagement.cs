// Stand-in (stubs/DirectoryServices) for System.DirectoryServices.AccountManagement (Windows only):
// PrincipalContext, UserPrincipal and GroupPrincipal as CymeDor calls them, over LDAP (LdapSession).
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine, Domain, ApplicationDirectory }

    [Flags]
    public enum ContextOptions { Negotiate = 1, SimpleBind = 2, SecureSocketLayer = 4, Signing = 8, Sealing = 16, ServerBind = 32 }

    public class PrincipalContext : IDisposable
    {
        internal readonly LdapSession Session;
        internal readonly string Container;

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
            : this(contextType, name, container, ContextOptions.Negotiate, userName, password) { }

        // Binds as userName (looked up by sAMAccountName) to the directory "name" (host[:port]); when the
        // bind is refused the context goes on reading anonymously, as slapd lets it.
        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            Session = LdapSession.Open(name);
            if (Session.Bind(null, null) == LdapSession.ServerDown)
                throw new COMException("The server is not operational.", LdapSession.ServerNotOperational);
            Container = Session.BaseOf(container);
            var user = Session.Search(Container, $"(sAMAccountName={LdapSession.Escape(userName)})", new[] { "1.1" });
            if (user.Count > 0 && Session.Bind(user[0].Dn, password) != LdapSession.Success)
                Session.Bind(null, null);
        }

        internal LdapRecord Find(string identity, string byName)
        {
            string filter = $"({byName}={LdapSession.Escape(identity)})";
            bool byDn = identity != null && identity.Contains("=");
            var found = Session.Search(byDn ? identity : Container, byDn ? "(objectClass=*)" : filter, Principal.Attributes, byDn);
            return found.FirstOrDefault();
        }

        public void Dispose() => Session.Dispose();
    }

    public abstract class Principal : IDisposable
    {
        internal static readonly string[] Attributes =
            { "sAMAccountName", "cn", "userAccountControl", "pwdLastSet", "accountExpires", "memberOf", "member" };

        internal readonly PrincipalContext Context;
        internal readonly LdapRecord Entry;

        internal Principal(PrincipalContext context, LdapRecord entry) { Context = context; Entry = entry; }

        public string DistinguishedName => Entry.Dn;

        // The identity compared between principals (a directory without SIDs: the normalized DN).
        public string Sid => LdapSession.Normalize(Entry.Dn);

        // Member through the user's memberOf or the group's member values.
        public bool IsMemberOf(GroupPrincipal group) =>
            Entry.Values("memberOf").Any(dn => LdapSession.Normalize(dn) == group.Sid)
            || group.Entry.Values("member").Any(dn => LdapSession.Normalize(dn) == Sid);

        public void Dispose() { }
    }

    public class UserPrincipal : Principal
    {
        private UserPrincipal(PrincipalContext context, LdapRecord entry) : base(context, entry) { }

        // The user whose sAMAccountName (or DN) is identityValue, under the context's container; null if none.
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var entry = context.Find(identityValue, "sAMAccountName");
            return entry == null ? null : new UserPrincipal(context, entry);
        }

        // userAccountControl: 0x2 account disabled, 0x10000 password never expires.
        public bool? Enabled => (Entry.Number("userAccountControl") & 0x2) == 0;
        public bool PasswordNeverExpires => (Entry.Number("userAccountControl") & 0x10000) != 0;

        // Windows file times; 0 (or never, for accountExpires) means none.
        public DateTime? LastPasswordSet => FileTime(Entry.Number("pwdLastSet"));
        public DateTime? AccountExpirationDate => FileTime(Entry.Number("accountExpires"));

        private static DateTime? FileTime(long value) =>
            value <= 0 || value == long.MaxValue ? (DateTime?)null : DateTime.FromFileTimeUtc(value);

        // The groups the user belongs to: its memberOf values and the groups that list it as member.
        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            var groups = Entry.Values("memberOf").Select(dn => Context.Find(dn, null))
                .Concat(Context.Session.Search(Context.Container, $"(member={LdapSession.Escape(Entry.Dn)})", Attributes))
                .Where(e => e != null)
                .GroupBy(e => LdapSession.Normalize(e.Dn))
                .Select(g => (Principal)new GroupPrincipal(Context, g.First()));
            return new PrincipalSearchResult<Principal>(groups.ToList());
        }
    }

    public class GroupPrincipal : Principal
    {
        internal GroupPrincipal(PrincipalContext context, LdapRecord entry) : base(context, entry) { }

        // The group whose sAMAccountName or cn (or DN) is identityValue, under the context's container; null if none.
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var entry = context.Find(identityValue, "sAMAccountName") ?? context.Find(identityValue, "cn");
            return entry == null ? null : new GroupPrincipal(context, entry);
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;

        internal PrincipalSearchResult(List<T> items) { this.items = items; }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }
}
