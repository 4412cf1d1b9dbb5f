// Stand-in for SQL Server, which cannot be had here: a small TDS 7.4 server on a loopback port that
// hands each statement on to PostgreSQL through Npgsql. It speaks only what System.Data.SqlClient
// needs for ValsaLio (PRELOGIN without encryption, LOGIN7, SQL batches, sp_executesql calls) and
// translates only the T-SQL that the service and its schema use (Translator.cs).
//   usage: SqlServer --port N --login USER --password PASSWORD --postgres CONNSTRING [FILE.sql ...]
// At start it runs each T-SQL file, split on GO lines as sqlcmd -i does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--")) options[args[i].Substring(2)] = args[++i];
                else files.Add(args[i]);
            }
            string postgres = options["postgres"];

            using (var conn = new NpgsqlConnection(postgres))
            {
                conn.Open();
                new NpgsqlCommand(Translator.Setup, conn).ExecuteNonQuery();
                conn.ReloadTypes();
                foreach (string file in files)
                {
                    foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (batch.Trim().Length == 0) continue;
                        try
                        {
                            new NpgsqlCommand(Translator.Translate(batch), conn).ExecuteNonQuery();
                        }
                        catch (PostgresException e)
                        {
                            Console.Error.WriteLine(file + ": " + e.MessageText);
                            return 1;
                        }
                    }
                }
            }

            var listener = new TcpListener(IPAddress.Loopback, int.Parse(options["port"]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on port " + options["port"]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new TdsSession(client, options["login"], options["password"], postgres);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
