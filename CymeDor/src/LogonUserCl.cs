/*
 * Declares the Win32 LogonUser and CloseHandle imports and uses them to probe a login, reporting
 * whether the failure code belongs to a fixed set of account states. CymeDor.CheckSubErrorCode
 * calls FindLdapSubErrorCode before its directory bind and turns a true result into an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace CymeDor
{
	/// <summary>
	/// Members without a value continue from the previous one: Network is 3, Batch 4, Service 5,
	/// and after Unlock 7 come NetworkCleartext 8 and NewCredentials 9.
	/// </summary>
	enum LogonTypes : uint
	{
		Interactive = 2,    //LOGON32_LOGON_INTERACTIVE
		Network,    //LOGON32_LOGON_NETWORK
		Batch,      //LOGON32_LOGON_BATCH
		Service,    //LOGON32_LOGON_SERVICE
		Unlock = 7, //LOGON32_LOGON_UNLOCK
		NetworkCleartext,   //LOGON32_LOGON_NETWORK_CLEARTEXT
		NewCredentials  //LOGON32_LOGON_NEW_CREDENTIALS
	}

	enum LogonProviders : uint
	{
		Default = 0x00000000,   //LOGON32_PROVIDER_DEFAULT
		WinNT35 = 0x00000001,   //LOGON32_PROVIDER_WINNT35
		WinNT40 = 0x00000002,   //LOGON32_PROVIDER_WINNT40
		WinNT50 = 0x00000003    //LOGON32_PROVIDER_WINNT50
	}
	class LogonUserCl
	{
		[DllImport("advapi32.dll", SetLastError = true)]
		static extern int LogonUser(string principal, string authority, string password,
		  LogonTypes logonType, LogonProviders logonProvider, out IntPtr token);

		[DllImportAttribute("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		private static extern bool CloseHandle(IntPtr handle);
		#region [Private]

		#endregion

		#region [Constructors]
		#endregion

		/// <summary>
		/// Returns true only for the user-not-found, logon-hours, password-expired,
		/// account-disabled, account-expired and must-change codes. Other failures such as
		/// ERROR_LOGON_FAILURE return false with errorCode still set, and a successful logon
		/// returns false with errorCode 0.
		/// </summary>
		public bool FindLdapSubErrorCode(string domain, string username, string password, out int errorCode)
		{
			bool bGenericError = false;
            IntPtr token = IntPtr.Zero;
			errorCode = 0;
            try
            {
				if (LogonUser(username, domain, password, LogonTypes.Interactive,
					 LogonProviders.Default, out token) == 0)
				{
					// Read right after the call, since SetLastError = true preserves the call's
					// error for Marshal.GetLastWin32Error.
					errorCode = Marshal.GetLastWin32Error();
					switch (errorCode)
					{
						case (int)CymeDor.LDAPErrors.ERROR_USER_NOT_FOUND:
						case (int)CymeDor.LDAPErrors.ERROR_INVALID_LOGON_HOURS:
						case (int)CymeDor.LDAPErrors.ERROR_PASSWORD_EXPIRED:
						case (int)CymeDor.LDAPErrors.ERROR_ACCOUNT_DISABLED:
						case (int)CymeDor.LDAPErrors.ERROR_ACCOUNT_EXPIRED:
						case (int)CymeDor.LDAPErrors.ERROR_PASSWORD_MUST_CHANGE:
							bGenericError = true;
							break;
						case (int)CymeDor.LDAPErrors.ERROR_INVALID_WORKSTATION:
                        default:
							bGenericError = false;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				bGenericError = false;
				throw;
			}
			finally
			{
				// Runs on every path, including when LogonUser failed and token is still
				// IntPtr.Zero.
				CloseHandle(token);
			}
			
			return bGenericError;
		}

		#region [Methods Helpers]
		#endregion
	}

}
