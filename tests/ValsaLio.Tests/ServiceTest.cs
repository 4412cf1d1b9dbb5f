using System;
using System.IO;
using System.Threading;

namespace ValsaLio.Tests
{
    /// <summary>
    /// Each test gets empty tables, its own Reports, Custom and output folders holding the blank
    /// placeholder report, a Paths.ini beside the service, and a started service.
    /// </summary>
    public abstract class ServiceTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "valsalio-" + Guid.NewGuid().ToString("N"));
        protected readonly ValsaLio Service;
        protected readonly DateTime Now;

        protected ServiceTest()
        {
            // The cycle matches PrintTime to the minute: keep clear of a minute's end.
            if (DateTime.Now.Second >= 55) Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            Now = DateTime.Now;
            foreach (string dir in new[] { "Reports", "Custom", "Out" })
                Directory.CreateDirectory(Path.Combine(Folder, dir));
            File.WriteAllText(Path.Combine(Folder, "Reports", "Blank.rpt"), "");
            File.WriteAllText(Path.Combine(Folder, "Custom", "Blank.rpt"), "");
            WriteIni("0", Now.AddHours(2).ToString("HH:mm"));
            Service = Harness.NewService(values =>
            {
                values["Reports"] = Path.Combine(Folder, "Reports");
                values["Custom"] = Path.Combine(Folder, "Custom");
            });
            foreach (string table in new[] { "Company", "Report", "Custom", "Vend", "MyUser" })
                Harness.Execute("DELETE FROM " + table);
            Harness.Start(Service);
        }

        protected static void WriteIni(string keepReports, string resetTime)
        {
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Paths.ini",
                "[AutoReports]\r\nkeepReports=" + keepReports + "\r\nresetTime=" + resetTime + "\r\n");
        }

        protected static void AddCompany(string name, string designComp, int autoReportsOff = 0)
        {
            Harness.Execute("INSERT Company (Name, SMTPServer, SMTPPort, SMTPFromAddress, SSL, DesignComp, AutoReportsOff) " +
                "VALUES (@p0, 'localhost', @p1, 'reports@example.com', 0, @p2, @p3)",
                name, int.Parse(Environment.GetEnvironmentVariable("VALSALIO_SMTP_PORT")), designComp, autoReportsOff);
        }

        /// <summary>A row of Report or Custom due at this test's minute that exports Blank.rpt as text to Out/output.</summary>
        protected void AddReport(string table, string output, string schedule = "Daily", int day = 0)
        {
            Harness.Execute("INSERT " + table + " (Name, MyGroup, Description, " + schedule + ", DayOfWeek, DayOfMonth, PrintTime, " +
                "ToPrint, ToEmail, ToFile, AutoGenerateName, FileName, FileType) " +
                "VALUES ('Blank.rpt', @p0, 'Daily sales', 1, @p1, @p1, @p2, 0, 0, 1, 0, @p3, 'Text')",
                output, day, Now.ToString("yyyy-MM-dd HH:mm"), OutPath(output));
        }

        protected string OutPath(string output)
        {
            return Path.Combine(Folder, "Out", output);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
