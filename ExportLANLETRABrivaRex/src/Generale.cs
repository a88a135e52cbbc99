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

        private static string StripTerminator(string strStringa)
        {
            string result;
            int num;
            try
            {
                if (strStringa == string.Empty)
                {
                    result = string.Empty;
                    return result;
                }
                result = strStringa;
                num = strStringa.IndexOf('\0');
                if (num >= 0)
                {
                    result = strStringa.Substring(0, num);
                }
            }
            catch
            {
                result = strStringa;
            }
            return result;
        }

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

        public static int ScriviIni(string strSezione, string strChiave, string strValore, string strFileIni)
        {
            int result;
            try
            {
                int num = Generale.WritePrivateProfileString(strSezione, strChiave, strValore, strFileIni);
                result = num;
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
                string strDirWindows = null;
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(255);
                uint windowsDirectory = Generale.GetWindowsDirectory(stringBuilder, 255u);
                strDirWindows = stringBuilder.ToString(0, (int)windowsDirectory);
                result = strDirWindows;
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
                string text = new string('\0', 255);
                int num = 0;
                int num2 = 0;
                int num3 = 255;
                num2 = Generale.OpenProcessToken(Generale.GetCurrentProcess(), TOKEN_QUERY, ref num);
                if (num2 == 0)
                {
                    result = string.Empty;
                }
                else
                {
                    num2 = Generale.GetUserProfileDirectory(num, text, ref num3);
                    Generale.CloseHandle(num);
                    if (num2 == 0)
                    {
                        result = string.Empty;
                    }
                    else
                    {
                        text = Generale.StripTerminator(text);
                        result = text;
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

        private const int TOKEN_QUERY = 8;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern int OpenProcessToken(int ProcessHandle, int DesiredAccess, ref int TokenHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern int CloseHandle(int hObject);

        [DllImport("userenv.dll", CharSet = CharSet.Auto)]
        private static extern int GetUserProfileDirectory(int hToken, string lpProfileDir, ref int lpcchSize);

        public static string CodificaPassword(string pwd)
        {
            
            
            string oUtf8 = pwd.ToUpper().Trim();
            char chCurrent;
            string strEncoded = "";

            for (int i = 1; i <= pwd.Length; i++)
            {
                chCurrent = Convert.ToChar(oUtf8.Substring(0, 1));
                oUtf8 = oUtf8.Substring(1, oUtf8.Length - 1);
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
            
          
            string t = pwd;            
            string strDecoded = string.Empty;
            char chCurrent;

            for (int i = 1; i <= pwd.Length; i++)
            {
                chCurrent = Convert.ToChar(t.Substring(0, 1));
                t = t.Substring(1, t.Length - 1);
                int c = Convert.ToInt32(chCurrent);
                c = (c - 5 - i);
                chCurrent = Convert.ToChar(c);
                strDecoded = strDecoded + chCurrent;
            }
            return strDecoded.ToLower();
        }




    }
}
