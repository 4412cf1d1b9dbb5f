using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Timers;

namespace ValsaLio.Tests
{
    /// <summary>
    /// Drives the real service as the service manager would, against the SQL Server stand-in that
    /// run.sh starts (VALSALIO_SQL_SERVER), with the event log in the folder run.sh names.
    /// </summary>
    internal static class Harness
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("VALSALIO_SQL_SERVER");
        public const string Password = "Rep0rts1";

        /// <summary>A service built from registry settings that reach the stand-in.</summary>
        public static ValsaLio NewService(Action<Dictionary<string, string>> change = null)
        {
            var values = PathsKey.Values(Server, Password);
            change?.Invoke(values);
            PathsKey.Write(values);
            return new ValsaLio();
        }

        /// <summary>OnStart, then the timer it starts is stopped so that only the test runs cycles.</summary>
        public static void Start(ValsaLio service)
        {
            Invoke(service, "OnStart", new object[] { new string[0] });
            Timer(service)?.Stop();
        }

        public static Timer Timer(ValsaLio service)
        {
            return (Timer)typeof(ValsaLio).GetField("timerCheckReports", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
        }

        public static void Cycle(ValsaLio service)
        {
            Invoke(service, "OnElapsedTime", new object[] { null, null });
        }

        private static void Invoke(ValsaLio service, string method, object[] args)
        {
            typeof(ValsaLio).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        public static int Execute(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(new ConnectionInfo().ConnString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(string sql)
        {
            var rows = new List<object[]>();
            using (var conn = new SqlConnection(new ConnectionInfo().ConnString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                using (SqlDataReader rd = cmd.ExecuteReader())
                    while (rd.Read())
                    {
                        var row = new object[rd.FieldCount];
                        rd.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>Messages written to an event log so far, oldest first.</summary>
        public static List<string> EventLog(string log)
        {
            if (!System.Diagnostics.EventLog.Exists(log)) return new List<string>();
            using (var eventLog = new EventLog(log))
                return eventLog.Entries.Cast<EventLogEntry>().Select(e => e.Message).ToList();
        }
    }
}
