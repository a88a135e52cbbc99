/*
 * Stand-in for the Windows logon calls CymeDor's LogonUserCl makes (advapi32 LogonUser, kernel32
 * CloseHandle): LogonUser looks the user up by sAMAccountName on the directory at
 * ldap://<authority>:389 (under the naming contexts of its root entry) and binds with the entry's DN.
 * On failure it returns 0 and leaves the Windows error in errno, which is where .NET and Mono read
 * the last error of a SetLastError call on Linux.
 */
#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <sys/time.h>
#include <ldap.h>

#define ERROR_USER_NOT_FOUND   0x525
#define ERROR_LOGON_FAILURE    0x52e
#define ERROR_NO_LOGON_SERVERS 0x51f

static char *find_user_dn(LDAP *ld, const char *user)
{
    char *attrs[] = { "namingContexts", NULL }, *none[] = { "1.1", NULL }, *dn = NULL;
    LDAPMessage *root = NULL;
    if (ldap_search_ext_s(ld, "", LDAP_SCOPE_BASE, "(objectClass=*)", attrs, 0, NULL, NULL, NULL, 0, &root) != LDAP_SUCCESS) {
        ldap_msgfree(root);
        return NULL;
    }
    struct berval in = { strlen(user), (char *)user }, esc;
    if (ldap_bv2escaped_filter_value(&in, &esc) != 0) {
        ldap_msgfree(root);
        return NULL;
    }
    char filter[512];
    snprintf(filter, sizeof filter, "(sAMAccountName=%s)", esc.bv_val);
    ber_memfree(esc.bv_val);
    struct berval **bases = ldap_get_values_len(ld, ldap_first_entry(ld, root), "namingContexts");
    for (int i = 0; bases && bases[i] && !dn; i++) {
        LDAPMessage *res = NULL;
        if (ldap_search_ext_s(ld, bases[i]->bv_val, LDAP_SCOPE_SUBTREE, filter, none, 0, NULL, NULL, NULL, 0, &res) == LDAP_SUCCESS) {
            LDAPMessage *e = ldap_first_entry(ld, res);
            if (e)
                dn = ldap_get_dn(ld, e);
        }
        ldap_msgfree(res);
    }
    ldap_value_free_len(bases);
    ldap_msgfree(root);
    return dn;
}

int LogonUser(const char *user, const char *authority, const char *password,
              unsigned int type, unsigned int provider, void **token)
{
    char url[300];
    int version = LDAP_VERSION3, rc, err = ERROR_NO_LOGON_SERVERS;
    struct timeval timeout = { 5, 0 };
    struct berval anon = { 0, NULL }, cred = { password ? strlen(password) : 0, (char *)password };
    LDAP *ld = NULL;
    *token = NULL;
    snprintf(url, sizeof url, "ldap://%s:389", authority ? authority : "");
    if (ldap_initialize(&ld, url) == LDAP_SUCCESS) {
        ldap_set_option(ld, LDAP_OPT_PROTOCOL_VERSION, &version);
        ldap_set_option(ld, LDAP_OPT_NETWORK_TIMEOUT, &timeout);
        if (ldap_sasl_bind_s(ld, NULL, LDAP_SASL_SIMPLE, &anon, NULL, NULL, NULL) == LDAP_SUCCESS) {
            char *dn = user ? find_user_dn(ld, user) : NULL;
            if (!dn)
                err = ERROR_USER_NOT_FOUND;
            else {
                rc = ldap_sasl_bind_s(ld, dn, LDAP_SASL_SIMPLE, &cred, NULL, NULL, NULL);
                err = rc == LDAP_SUCCESS ? 0 : rc == LDAP_SERVER_DOWN ? ERROR_NO_LOGON_SERVERS : ERROR_LOGON_FAILURE;
                ldap_memfree(dn);
            }
        }
        ldap_unbind_ext_s(ld, NULL, NULL);
    }
    if (err) {
        errno = err;
        return 0;
    }
    *token = (void *)1;
    return 1;
}

int CloseHandle(void *handle)
{
    return 1;
}
