/*
 * Checks OnStart's effects: each test builds a service from fresh registry settings, starts it
 * through the harness and inspects the Version table or event log.
 */
using System;
using System.Reflection;
using Xunit;

namespace ValsaLio.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, since they share the registry key, tables and
    /// event log.
    /// </summary>
    [Collection("service")]
    public class StartTests
    {
        private static readonly string BuildVersion = typeof(ValsaLio).Assembly.GetName().Version.ToString();

        [Fact]
        public void OnStartInsertsThisMachinesVersionRowThenUpdatesIt()
        {
            ValsaLio service = Harness.NewService();
            // An empty Version table makes the first start insert a row.
            Harness.Execute("DELETE FROM Version");
            Harness.Start(service);
            object[] first = Assert.Single(Harness.Rows("SELECT Program, ComputerName, Version, LastStartup FROM Version"));
            Assert.Equal(new object[] { "ValsaLio", Environment.MachineName, BuildVersion }, new[] { first[0], first[1], first[2] });

            // Stale values force the second start to overwrite; Assert.Single shows it updated
            // rather than added a row.
            Harness.Execute("UPDATE Version SET Version = '0.9', LastStartup = '2000-01-01'");
            Harness.Start(service);
            object[] second = Assert.Single(Harness.Rows("SELECT Version, LastStartup FROM Version"));
            Assert.Equal(BuildVersion, second[0]);
            Assert.True((DateTime)second[1] >= (DateTime)first[3]);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheStartErrorLogged()
        {
            ValsaLio service = Harness.NewService(values => values["PASSWORD"] = PathsKey.Encode("wrong"));
            Harness.Start(service);
            Assert.Contains(Harness.EventLog("AC Auto Reports Log"),
                m => m.StartsWith("Error starting the ValsaLio service. Error: Login failed for user 'valsalio'."));
            Assert.NotNull(Harness.Timer(service));
        }
    }
}
