/*
 * Static helpers that wrap Win32 calls to read and write INI values and to find the Windows and
 * current-user profile directories, plus a reversible character-shift encoding for passwords. Each
 * wrapper catches exceptions and returns a fallback, an empty string or -1, so callers test for
 * these values instead of handling errors. Form1 and Impostazioni treat an empty profile path as
 * the cue to use the Windows directory. The profile lookup opens the process token, queries the
 * directory into a preallocated buffer and trims it with StripTerminator.
 */
using System;
using System.Runtime.InteropServices;



namespace ExportLANLETRABrivaRex
{
    using System;
    using System.Text;
    using System.Security.Cryptography;
    using System.Data.OracleClient;

    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;
    using C1.C1Zip;

    class Generale
    {
        internal Generale()
        {
        }

        /// <summary>
        /// Cuts a string at its first NUL character, so abc followed by padding NULs becomes abc. A
        /// string without a NUL is returned unchanged, and an empty one returns empty.
        /// </summary>
        private static string StripTerminator(string strStringa)
        {
            string result;
            int terminatore;
            try
            {
                if (strStringa == string.Empty)
                {
                    result = string.Empty;
                    return result;
                }
                result = strStringa;
                terminatore = strStringa.IndexOf('\0');
                if (terminatore >= 0)
                {
                    result = strStringa.Substring(0, terminatore);
                }
            }
            catch
            {
                result = strStringa;
            }
            return result;
        }

        /// <summary>
        /// The 500-character buffer caps the value: the API truncates anything longer and returns
        /// strDefault when the section or key is absent. An exception yields an empty string, not
        /// the default.
        /// </summary>
        public static string LeggiIni(string strSezione, string strChiave, string strDefault, string strFileIni)
        {
            string result;
            try
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(500);
                Generale.GetPrivateProfileString(strSezione, strChiave, strDefault, stringBuilder, (uint)stringBuilder.Capacity, strFileIni);
                result = stringBuilder.ToString();
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Returns the API result, nonzero on success and 0 on failure, or -1 when the call itself
        /// throws, so all three cases stay distinct.
        /// </summary>
        public static int ScriviIni(string strSezione, string strChiave, string strValore, string strFileIni)
        {
            int result;
            try
            {
                result = Generale.WritePrivateProfileString(strSezione, strChiave, strValore, strFileIni);
            }
            catch
            {
                result = -1;
            }
            return result;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, uint nSize, string lpFileName);

        public static string GetWindowsDir()
        {
            string result;
            try
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(255);
                // The return value is the number of characters copied, so a 0 gives an empty
                // string. If the path needed more than 255 characters, the larger length makes
                // ToString throw, and the catch turns that into an empty string.
                uint lunghezza = Generale.GetWindowsDirectory(stringBuilder, 255u);
                result = stringBuilder.ToString(0, (int)lunghezza);
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }

        public static string GetUserProfileDir()
        {
            string result;
            try
            {
                // Buffer of 255 NULs passed to the API with lunghezza as its capacity in
                // characters. The unused tail stays NUL, and StripTerminator removes it.
                string profileDir = new string('\0', 255);
                int token = 0;
                int lunghezza = 255;
                // A zero return means failure for both Win32 calls and maps to an empty string.
                // The token is closed right after the query, whether or not the query succeeded.
                int esito = Generale.OpenProcessToken(Generale.GetCurrentProcess(), TOKEN_QUERY, ref token);
                if (esito == 0)
                {
                    result = string.Empty;
                }
                else
                {
                    esito = Generale.GetUserProfileDirectory(token, profileDir, ref lunghezza);
                    Generale.CloseHandle(token);
                    if (esito == 0)
                    {
                        result = string.Empty;
                    }
                    else
                    {
                        result = Generale.StripTerminator(profileDir);
                    }
                }
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetWindowsDirectory(System.Text.StringBuilder lpBuffer, uint uSize);

        /// <summary>
        /// Access right passed to OpenProcessToken that allows querying the token, which is all
        /// GetUserProfileDirectory needs.
        /// </summary>
        private const int TOKEN_QUERY = 8;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern int OpenProcessToken(int ProcessHandle, int DesiredAccess, ref int TokenHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern int CloseHandle(int hObject);

        [DllImport("userenv.dll", CharSet = CharSet.Auto)]
        private static extern int GetUserProfileDirectory(int hToken, string lpProfileDir, ref int lpcchSize);

        /// <summary>
        /// Uppercases and trims the input, then adds 5 plus the 1-based position to each character
        /// code, and any code outside 1 to 255 becomes 42. For ab: A (65) + 6 = 71 gives G, and B
        /// (66) + 7 = 73 gives I, so the result is GI.
        /// </summary>
        public static string CodificaPassword(string pwd)
        {
            
            
            string daCodificare = pwd.ToUpper().Trim();
            char chCurrent;
            string strEncoded = "";

            for (int i = 1; i <= pwd.Length; i++)
            {
                chCurrent = Convert.ToChar(daCodificare.Substring(0, 1));
                daCodificare = daCodificare.Substring(1, daCodificare.Length - 1);
                int c = Convert.ToInt32(chCurrent);
                c = c + 5 + i;
                if ((c < 1) || (c > 255))
                    c = 42;
                chCurrent =Convert.ToChar(c);
                strEncoded = strEncoded + chCurrent;
            }
            return strEncoded;
        } 
		

        public static string DecodificaPassword(string pwd)
        {
            
          
            string daDecodificare = pwd;            
            string strDecoded = string.Empty;
            char chCurrent;

            for (int i = 1; i <= pwd.Length; i++)
            {
                chCurrent = Convert.ToChar(daDecodificare.Substring(0, 1));
                daDecodificare = daDecodificare.Substring(1, daDecodificare.Length - 1);
                int c = Convert.ToInt32(chCurrent);
                c = (c - 5 - i);
                chCurrent = Convert.ToChar(c);
                strDecoded = strDecoded + chCurrent;
            }
            return strDecoded.ToLower();
        }




    }
}
