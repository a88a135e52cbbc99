using System;
using System.Data.SqlClient;
using System.IO;
using ExportLANLETRABrivaRex;

namespace ExportLANLETRABrivaRex.Tests
{
    /// <summary>
    /// A fresh database per test, reached through the SQL Server stand-in (stubs/TdsServer, started
    /// by its start.sh), with the tables of ExportLANLETRABrivaRex/db/schema.sql.
    /// </summary>
    internal static class TestDb
    {
        /// <summary>Creates a database with a unique name and the schema; returns the program's settings for it.</summary>
        internal static Impostazioni Create()
        {
            SqlConnection.ClearAllPools(); // earlier tests' connections go back to PostgreSQL
            string name = "etw_" + Guid.NewGuid().ToString("N").Substring(0, 16);
            using (var conn = new SqlConnection("server=" + TestEnv.Server + ";database=postgres;uid=" + TestEnv.User + ";pwd=ET_" + TestEnv.Password))
            {
                conn.Open();
                new SqlCommand("CREATE DATABASE " + name, conn).ExecuteNonQuery();
            }
            Impostazioni imp = TestEnv.Settings(name);
            Exec(imp, File.ReadAllText(Schema()));
            return imp;
        }

        /// <summary>The start-up update as Program.Main runs it; returns the manager, connection open.</summary>
        internal static ExportLANLETRABrivaRexManager StartUp(Impostazioni imp)
        {
            var m = new ExportLANLETRABrivaRexManager(imp);
            m.OpenConnection();
            Xunit.Assert.True(m.CheckAggiornamentoDb(out string errore), errore);
            m.CheckExistProtocolloBrivaRex();
            m.CheckCampoCodiceRadar();
            return m;
        }

        /// <summary>Runs sql with args as @p0, @p1, ...; returns the rows affected.</summary>
        internal static int Exec(Impostazioni imp, string sql, params object[] args) => Run(imp, sql, args, c => c.ExecuteNonQuery());

        /// <summary>Runs sql with args as @p0, @p1, ...; returns the first column of the first row (null if none).</summary>
        internal static object Scalar(Impostazioni imp, string sql, params object[] args) => Run(imp, sql, args, c => c.ExecuteScalar());

        static T Run<T>(Impostazioni imp, string sql, object[] args, Func<SqlCommand, T> run)
        {
            using (var conn = new SqlConnection(imp.ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                conn.Open();
                return run(cmd);
            }
        }

        static string Schema()
        {
            // CodeBase: where the test assembly was built, also when the runner runs a shadow copy.
            string built = Path.GetDirectoryName(new Uri(typeof(TestDb).Assembly.CodeBase).LocalPath);
            for (var dir = new DirectoryInfo(built); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "ExportLANLETRABrivaRex", "db", "schema.sql");
                if (File.Exists(path)) return path;
            }
            throw new FileNotFoundException("ExportLANLETRABrivaRex/db/schema.sql");
        }
    }
}
