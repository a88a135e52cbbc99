using System;
using System.IO;
using ExportLANLETRABrivaRex;
using Xunit;

// The settings live in process-wide places (WINDIR, the INI file), and forms share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExportLANLETRABrivaRex.Tests
{
    /// <summary>
    /// Lays out the program's settings the way a user's machine holds them: ETCS.ini in the
    /// Windows folder (WINDIR, read by stubs/winapi) and Dbserver.dat in the program folder it names.
    /// </summary>
    internal static class TestEnv
    {
        /// <summary>The SQL Server stand-in (stubs/TdsServer); TDS_SERVER overrides it.</summary>
        internal static readonly string Server = Environment.GetEnvironmentVariable("TDS_SERVER") ?? "127.0.0.1,14330";
        /// <summary>Database user and password as the program decodes them from Dbserver.dat.</summary>
        internal const string User = "etweb";
        internal const string Password = "secret";

        /// <summary>
        /// The program's settings for the database dbName, read as Program.Main reads them from
        /// ETCS.ini and Dbserver.dat, written in a new temporary folder that WINDIR points at.
        /// Dbserver.dat, as Impostazioni reads it: line 2 the type (0 SQL Server), line 3 the SQL
        /// security (empty here), line 4 the coded password, line 5 the coded user.
        /// </summary>
        internal static Impostazioni Settings(string dbName)
        {
            string dir = Path.Combine(Path.GetTempPath(), "etcs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ETCS.ini"),
                "[General]\nProgramPath=" + dir + "\nDbServer=" + Server + "\nDbNome=" + dbName + "\nSQLSecurity=1\n");
            File.WriteAllText(Path.Combine(dir, "Dbserver.dat"),
                "\n0\n\n" + Generale.CodificaPassword(Password) + "\n" + Generale.CodificaPassword(User) + "\n");
            Environment.SetEnvironmentVariable("WINDIR", dir);
            return new Impostazioni();
        }
    }
}
