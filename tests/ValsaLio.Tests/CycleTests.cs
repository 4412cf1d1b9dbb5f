/*
 * Runs single service cycles over company and report rows that ServiceTest adds, then checks which
 * export files appear in the Out folder, which rows a machine or AutoReportsOff setting holds
 * back, and that a failed cycle is logged.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ValsaLio.Tests
{
    [Collection("service")]
    public class CycleTests : ServiceTest
    {
        [Fact]
        public void DailyReportDueThisMinuteIsGenerated()
        {
            // Given in lower case, the machine name is expected to match without regard to case.
            AddCompany("Contoso", Environment.MachineName.ToLower());
            AddReport("Report", "daily");
            Harness.Cycle(Service);
            Assert.True(File.Exists(OutPath("daily.txt")));

            File.Delete(OutPath("daily.txt"));
            Harness.Cycle(Service);
            Assert.False(File.Exists(OutPath("daily.txt")));
        }

        [Fact]
        public void CustomRowsRunBesideTheReportRowsOfTheirMinute()
        {
            AddCompany("Contoso", Environment.MachineName);
            foreach (string table in new[] { "Custom", "Report" })
            {
                AddReport(table, table + "-daily");
                AddReport(table, table + "-weekly", "Weekly", (int)Now.DayOfWeek + 1);
                AddReport(table, table + "-monthly", "Monthly", Now.Day);
            }
            Harness.Cycle(Service);
            Assert.Equal(new[] { "Custom-daily.txt", "Custom-monthly.txt", "Custom-weekly.txt", "Report-daily.txt", "Report-monthly.txt", "Report-weekly.txt" },
                Directory.GetFiles(Path.Combine(Folder, "Out")).Select(Path.GetFileName).OrderBy(f => f));
            // Export writes the loaded report's path on its Report line, so this shows that rows
            // from the Custom table load Blank.rpt from the Custom folder.
            Assert.Contains("Report: " + Path.Combine(Folder, "Custom") + "\\Blank.rpt", File.ReadAllLines(OutPath("Custom-daily.txt")));
        }

        [Fact]
        public void WeeklyAndMonthlyRowsRunOnTheirDayOnly()
        {
            AddCompany("Contoso", Environment.MachineName);
            // Day numbers here run from 1 on Sunday to 7 on Saturday; weekDay % 7 + 1 is the next
            // day, so Saturday's 7 gives 1.
            int weekDay = (int)Now.DayOfWeek + 1;
            AddReport("Report", "weekly-today", "Weekly", weekDay);
            AddReport("Report", "weekly-other", "Weekly", weekDay % 7 + 1);
            AddReport("Report", "monthly-today", "Monthly", Now.Day);
            // Now.Day % 28 + 1 is never today's day and never above 28: day 28 gives 1, and day 31
            // gives 4.
            AddReport("Report", "monthly-other", "Monthly", Now.Day % 28 + 1);
            Harness.Cycle(Service);
            Assert.Equal(new[] { "monthly-today.txt", "weekly-today.txt" },
                Directory.GetFiles(Path.Combine(Folder, "Out")).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void ReportsRunOnlyOnTheDesignatedMachineWithAutoReportsOn()
        {
            AddReport("Report", "daily");
            AddCompany("Contoso", "ANOTHER-PC");
            Harness.Cycle(Service);
            Harness.Execute("UPDATE Company SET DesignComp = @p0, AutoReportsOff = 1", Environment.MachineName);
            Harness.Cycle(Service);
            Assert.False(File.Exists(OutPath("daily.txt")));

            // The test expects DesignComp '$dralanixnet' with AutoReportsOff cleared to let the
            // report run on this machine.
            Harness.Execute("UPDATE Company SET Name = 'Example Site', DesignComp = '$dralanixnet', AutoReportsOff = 0");
            Harness.Cycle(Service);
            Assert.True(File.Exists(OutPath("daily.txt")));
        }

        [Fact]
        public void FailureInACycleIsLoggedAndTheTimerGoesOn()
        {
            WriteIni("0", "not a time");
            int before = Harness.EventLog("Application").Count;
            Harness.Cycle(Service);
            Assert.Contains(Harness.EventLog("Application").Skip(before), m => m.Contains(" failed. Message: "));
            var timer = Harness.Timer(Service);
            Assert.True(timer.Enabled);
            // The service leaves the timer enabled, so it is stopped here once checked.
            timer.Stop();
        }
    }
}
