/*
 * Runs as a Windows service that checks, on a 50-second timer, which scheduled reports are due in
 * the current minute and hands each one to ReportGenerationThread. The constructor reads the
 * database settings from the registry and builds the connection string into the shared
 * ConnectionInfo fields, and every later step reads it from there. OnStart starts the timer and
 * then records this build's version in the Version table. Each tick stops the timer, reads
 * Paths.ini and may end the process at the configured reset minute, then loads the Company row. If
 * this machine is the active server and reports are not switched off, the tick queries daily,
 * weekly and monthly rows in the Report and Custom tables before the timer is started again.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using System.Data.SqlClient;

namespace ValsaLio
{
    public partial class ValsaLio : ServiceBase
    {
        /// <summary>
        /// The Windows locale constant that makes GetLocaleInfo return the locale's default ANSI
        /// code page number as text, which decryptAC then passes to Encoding.GetEncoding.
        /// </summary>
        public const int LOCALE_IDEFAULTANSICODEPAGE = 0x1004;

        /// <summary>
        /// Written to by OnStart and OnStop. Failures during a cycle go through
        /// WriteEventToWindowsLog to the Application log instead.
        /// </summary>
        public EventLog AutoReportsLog;
        /// <summary>
        /// Created in OnStart. Each tick stops it for the length of the cycle, and the finally in
        /// OnElapsedTime starts it again, so the next tick comes 50 seconds after the previous
        /// cycle ends.
        /// </summary>
        protected Timer timerCheckReports;
        // The minute whose reports the last cycle checked, as yyyy-MM-dd HH:mm.
        private string lastCheckedMinute = "";

        /// <summary>
        /// Reads one key from an INI file into the buffer. When the section or key is missing it
        /// copies lpDefault, and a longer value is cut to nSize minus one characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFilePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint WritePrivateProfileString(string lpAppName, string lpKeyName, string lpValue, string lpFilePath);

        /// <summary>
        /// GetSystemDefaultLCID and GetLocaleInfo are called only from decryptAC, to find the
        /// system's ANSI code page.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDefaultLCID();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetLocaleInfo(uint Locale, uint LCType, [Out] StringBuilder lpLCData, int cchData);

        // Required designer variable.
        private IContainer components = null;

        /// <summary>
        /// Runs once when Main builds the service, before OnStart. It fills the static
        /// ConnectionInfo fields, so every later new ConnectionInfo() already carries ConnString.
        /// </summary>
        public ValsaLio()
        {
            ConnectionInfo mainConnect = new ConnectionInfo();
            Microsoft.Win32.RegistryKey pKey;
            Microsoft.Win32.RegistryKey priReg = Microsoft.Win32.Registry.LocalMachine;

            string strSub = "";

            // IntPtr.Size is 4 in a 32-bit process, which reads the key under Software directly. A
            // 64-bit process reads the Wow6432Node copy, where values written through the 32-bit
            // registry view are kept.
            if (System.IntPtr.Size == 4)
                strSub = "Software\\Dralanix\\Paths";
            else
                strSub = "Software\\Wow6432Node\\Dralanix\\Paths";

            // The key is opened read-only. If the key or any of the named values is absent,
            // OpenSubKey or GetValue returns null and the ToString call throws, so the service
            // object is never built.
            pKey = priReg.OpenSubKey(strSub, false);
            mainConnect.ServerName = pKey.GetValue("SERVER").ToString();
            mainConnect.DatabaseName = pKey.GetValue("DATABASENAME").ToString();
            mainConnect.DbUserName = pKey.GetValue("LOGIN").ToString();
            string passwd = pKey.GetValue("PASSWORD").ToString();
            mainConnect.RptPath = pKey.GetValue("Reports").ToString();
            mainConnect.RptCustomPath = pKey.GetValue("Custom").ToString();
            mainConnect.DbPassword = decryptAC(passwd);
            mainConnect.WinAuth = pKey.GetValue("WinAuth").ToString();

            // Only the exact text "1" selects Windows integrated security. Any other WinAuth value
            // builds a SQL login string from the user name and the decoded password. Both forms
            // wait up to 90 seconds to connect.
            if (mainConnect.WinAuth == "1")
            {
                mainConnect.ConnString = "Data Source=" + mainConnect.ServerName + ";" +
                        "Initial Catalog=" + mainConnect.DatabaseName + ";" +
                        "Persist Security Info=True;Connect Timeout=90;" +
                        "Integrated Security=True";
            }
            else
            {
                mainConnect.ConnString = "Data Source=" + mainConnect.ServerName + ";" +
                        "Initial Catalog=" + mainConnect.DatabaseName + ";" +
                        "Persist Security Info=True;User ID=" + mainConnect.DbUserName +
                        ";Password=" + mainConnect.DbPassword + ";Connect Timeout=90";
            }

            InitializeComponent();
            if (!EventLog.SourceExists("ValsaLio_Log"))
                EventLog.CreateEventSource("ValsaLio_Log", "AC Auto Reports Log");
        }

        /// <summary>
        /// Starts the report timer, then records this build's version for this machine in the
        /// Version table.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                AutoReportsLog.WriteEntry("ValsaLio Service Started.", EventLogEntryType.Information);

                // 50,000 ms is under a minute, so while a cycle's work stays short every HH:mm
                // value is seen by at least one tick; two ticks can also fall in the same minute,
                // which OnElapsedTime checks only once.
                timerCheckReports = new Timer(50000);
                timerCheckReports.Elapsed += new System.Timers.ElapsedEventHandler(this.OnElapsedTime);
                timerCheckReports.Start();

                ConnectionInfo conns = new ConnectionInfo();
                string sVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // One connection and one command serve both steps. The count query closes the
                // connection and clears the command text and parameters before the insert or
                // update reopens it.
                SqlConnection vconn = new SqlConnection(conns.ConnString);

                SqlCommand vcmd = new SqlCommand("SELECT COUNT(*) FROM Version WHERE Program = 'ValsaLio' AND ComputerName = @ComputerName", vconn);
                vcmd.Parameters.AddWithValue("@ComputerName", System.Environment.MachineName);
                vconn.Open();
                int rsCount = Convert.ToInt32(vcmd.ExecuteScalar());
                vconn.Close();
                vcmd.CommandText = "";
                vcmd.Parameters.Clear();

                // A count of 0 means this program has no row for this machine yet, so one is
                // inserted. Otherwise every matching row gets the current version and startup
                // time.
                if (rsCount == 0)
                {
                    vcmd.CommandText = "INSERT Version (Program, ComputerName, Version, LastStartup) " +
                        "VALUES ('ValsaLio', @ComputerName, @Version, GETDATE())";
                    vcmd.Parameters.AddWithValue("@ComputerName", System.Environment.MachineName);
                    vcmd.Parameters.AddWithValue("@Version", sVer);
                    vconn.Open();
                    vcmd.ExecuteNonQuery();
                    vconn.Close();
                }
                else
                {
                    vcmd.CommandText = "UPDATE Version SET Version = @Version, LastStartup = GETDATE() WHERE Program = 'ValsaLio' AND ComputerName = @ComputerName";
                    vcmd.Parameters.AddWithValue("@Version", sVer);
                    vcmd.Parameters.AddWithValue("@ComputerName", System.Environment.MachineName);
                    vconn.Open();
                    vcmd.ExecuteNonQuery();
                    vconn.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure above is only logged. The timer is started first, so the cycles
                // still check reports, for example once the database can be reached.
                AutoReportsLog.WriteEntry("Error starting the ValsaLio service. Error: " + e.Message + Environment.NewLine + e.StackTrace, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Writes a stopped entry to AutoReportsLog at Warning level and does nothing else.
        /// </summary>
        protected override void OnStop()
        {
            AutoReportsLog.WriteEntry("ValsaLio Service Stopped.", EventLogEntryType.Warning);
        }

        /// <summary>
        /// Runs on a thread-pool thread for each timer tick. The inner catch logs any failure in
        /// the cycle, and the outer finally restarts the timer whether the cycle finished, failed
        /// or returned early.
        /// </summary>
        private void OnElapsedTime(object source, ElapsedEventArgs e)
        {
            try
            {
                ConnectionInfo conns;
                try
                {
                    // Stopping first keeps later ticks from starting another cycle while this one
                    // is still querying or generating reports.
                    timerCheckReports.Stop();
                    conns = new ConnectionInfo();
                    // Paths.ini is looked for in the application's base directory. Without it,
                    // KeepFiles and TimeToReset keep their earlier values and the reset check is
                    // skipped.
                    string iniPath = AppDomain.CurrentDomain.BaseDirectory + "Paths.ini";
                    if (File.Exists(iniPath))
                    {
                        StringBuilder keep = new StringBuilder(50);

                        // The nested tests below reduce to this: exactly "1" gives true, and
                        // anything else, including empty, gives false.
                        GetPrivateProfileString("AutoReports", "keepReports", "", keep, 50, iniPath);
                        if (keep.ToString() == "")
                            conns.KeepFiles = false;
                        else
                            if (keep.ToString() == "1")
                                conns.KeepFiles = true;
                            else
                                conns.KeepFiles = false;

                        StringBuilder timeReset = new StringBuilder(10);
                        GetPrivateProfileString("AutoReports", "resetTime", "", timeReset, 10, iniPath);
                        conns.TimeToReset = timeReset.ToString();

                        // An empty resetTime means 23:59. Convert.ToDateTime parses the time onto
                        // today's date and throws on text it cannot parse, which the catch below
                        // logs. For example, a resetTime of 2:05 gives restrtTime "02:05", which
                        // any tick between 02:05:00 and 02:05:59 matches.
                        DateTime myTime = Convert.ToDateTime(conns.TimeToReset == "" ? "23:59" : conns.TimeToReset);
                        string tmNow = DateTime.Now.ToString("HH:mm");
                        string restrtTime = myTime.ToString("HH:mm");
                        if (restrtTime == tmNow)
                        {
                            WriteEventToWindowsLog("ValsaLio", "Service is shutting down for restart.");
                            // Environment.Exit ends the process with code 1, so no report query of
                            // this cycle runs, and finally blocks, including the one that restarts
                            // the timer, are not executed.
                            Environment.Exit(1);
                        }
                    }

                    string activeServer = "";

                    SqlConnection vconn = new SqlConnection(conns.ConnString);
                    // ISNULL gives every column a value, so the GetString, GetInt32 and GetBoolean
                    // calls below never meet DBNull. SMTPPort defaults to 25, and SSL and
                    // AutoReportsOff default to 0. Name is selected twice, at ordinals 5 and 9.
                    SqlCommand vcmd = new SqlCommand("SELECT ISNULL(SMTPServer, ''), ISNULL(SMTPUserID, ''), ISNULL(EmailPassword, ''), " +
                        "ISNULL(SMTPFromAddress, ''), ISNULL(DesignComp, ''), ISNULL(Name, ''), ISNULL(SMTPPort, 25), ISNULL(SSL, 0), ISNULL(AutoReportsOff, 0), ISNULL(Name, '') FROM Company", vconn);
                    vconn.Open();
                    SqlDataReader rd = vcmd.ExecuteReader();
                    if (rd.HasRows)
                    {
                        // Every row is read, and each one overwrites the previous, so with several
                        // Company rows the last one returned wins. With no rows, the values from
                        // earlier cycles remain and activeServer stays empty.
                        while (rd.Read())
                        {
                            conns.SMTPServer = rd.GetString(0);
                            conns.SMTPUserID = rd.GetString(1);
                            conns.SMTPPassword = rd.GetString(2);
                            conns.SMTPFromAddress = rd.GetString(3);
                            activeServer = rd.GetString(4);
                            conns.StrCompanyName = rd.GetString(5);
                            conns.SMTPPort = rd.GetInt32(6);
                            conns.SSL = rd.GetBoolean(7);
                            conns.AutoReportsOff = rd.GetBoolean(8);
                            conns.CompanyName = rd.GetString(9);
                        }
                    }
                    rd.Close();
                    vconn.Close();

                    string acServer = "";

                    // For one fixed company name the active-server test uses a fixed name;
                    // otherwise it uses this machine's name. Both sides are upper-cased, so
                    // DesignComp matches regardless of case.
                    if (conns.CompanyName == "Example Site")
                        acServer = "$DralanixNet".ToUpper();
                    else
                        acServer = System.Environment.MachineName.ToUpper();

                    // Only the machine named in Company.DesignComp runs the report queries, so any
                    // other machine sharing the database skips them on every tick.
                    if (activeServer.ToUpper() == acServer && !conns.AutoReportsOff)
                    {
                        DateTime dtNow = DateTime.Now;

                        // DayOfWeek counts Sunday as 0, so adding 1 gives Sunday as 1 through
                        // Saturday as 7. A Wednesday gives 4, which is the value the DayOfWeek
                        // column must hold for that day.
                        int dayOfWk = (int)dtNow.DayOfWeek + 1;
                        // Day runs from 1 to 31, so a monthly row whose DayOfMonth is larger than
                        // the number of days in the current month never matches that month.
                        int dayOfMon = dtNow.Day;
                        string timeNow = dtNow.ToString("HH:mm");
                        // A second tick in a minute already checked runs nothing.
                        if (dtNow.ToString("yyyy-MM-dd HH:mm") == lastCheckedMinute) return;
                        // The minute is stored only after the Company check passes. Ticks on a
                        // machine that is not the active server, or while reports are switched
                        // off, record nothing.
                        lastCheckedMinute = dtNow.ToString("yyyy-MM-dd HH:mm");

                        // Style 108 converts PrintTime to hh:mm:ss, and LEFT(..., 5) keeps hh:mm,
                        // so a PrintTime of 14:30:00 matches when timeNow is "14:30". A NULL
                        // PrintTime becomes '' and never matches. Name and MyGroup come back
                        // trimmed, with NULL read as ''.
                        SqlCommand repCmd = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Report WHERE Daily = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime", vconn);
                        repCmd.Parameters.AddWithValue("@PrintTime", timeNow);
                        vconn.Open();
                        SqlDataReader repRd = repCmd.ExecuteReader();
                        if (repRd.HasRows)
                        {
                            while (repRd.Read())
                            {
                                // Each row overwrites RptFile and RptCategory before the call. The
                                // second argument of GenerateReport is false for Report rows and
                                // true for Custom rows.
                                conns.RptFile = repRd.GetString(0);
                                conns.RptCategory = repRd.GetString(1);

                                ReportGenerationThread toRun = new ReportGenerationThread();
                                toRun.GenerateReport(conns.RptFile, false, conns.RptCategory);
                            }
                        }
                        {
                            // Custom is queried whether or not a daily standard report matched
                            // this minute. It needs its own connection because repRd still holds
                            // vconn, and a connection allows one open reader unless
                            // MultipleActiveResultSets is set.
                            SqlConnection customConn = new SqlConnection(conns.ConnString);
                            SqlCommand customCmd = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Custom WHERE Daily = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime", customConn);
                            customCmd.Parameters.AddWithValue("@PrintTime", timeNow);
                            customConn.Open();
                            SqlDataReader customRd = customCmd.ExecuteReader();
                            if (customRd.HasRows)
                            {
                                while (customRd.Read())
                                {
                                    conns.RptFile = customRd.GetString(0);
                                    conns.RptCategory = customRd.GetString(1);

                                    ReportGenerationThread toRun = new ReportGenerationThread();
                                    toRun.GenerateReport(conns.RptFile, true, conns.RptCategory);
                                }
                            }
                            customRd.Close();
                            customConn.Close();
                        }
                        // The daily Report reader and its connection are closed only after the
                        // Custom rows are handled, and vconn is then reopened for the weekly
                        // query.
                        repRd.Close();
                        vconn.Close();

                        // Weekly rows must match both the current HH:mm and dayOfWk. Report rows
                        // are handled first, then Custom rows, in the same order as the daily
                        // pass.
                        SqlCommand repWeekCmd = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Report WHERE Weekly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime" +
                            " AND DayOfWeek = @DayOfWeek", vconn);
                        repWeekCmd.Parameters.AddWithValue("@PrintTime", timeNow);
                        repWeekCmd.Parameters.AddWithValue("@DayOfWeek", dayOfWk);
                        vconn.Open();
                        SqlDataReader repWeekRd = repWeekCmd.ExecuteReader();
                        if (repWeekRd.HasRows)
                        {
                            while (repWeekRd.Read())
                            {
                                conns.RptFile = repWeekRd.GetString(0);
                                conns.RptCategory = repWeekRd.GetString(1);

                                ReportGenerationThread toRun = new ReportGenerationThread();
                                toRun.GenerateReport(conns.RptFile, false, conns.RptCategory);
                            }
                        }
                        {
                            // Same rule as the daily Custom query, on a separate connection.
                            SqlConnection customConn = new SqlConnection(conns.ConnString);
                            SqlCommand customCmd = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Custom WHERE Weekly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime" +
                                " AND DayOfWeek = @DayOfWeek", customConn);
                            customCmd.Parameters.AddWithValue("@PrintTime", timeNow);
                            customCmd.Parameters.AddWithValue("@DayOfWeek", dayOfWk);
                            customConn.Open();
                            SqlDataReader customRd = customCmd.ExecuteReader();
                            if (customRd.HasRows)
                            {
                                while (customRd.Read())
                                {
                                    conns.RptFile = customRd.GetString(0);
                                    conns.RptCategory = customRd.GetString(1);

                                    ReportGenerationThread toRun = new ReportGenerationThread();
                                    toRun.GenerateReport(conns.RptFile, true, conns.RptCategory);
                                }
                            }
                            customRd.Close();
                            customConn.Close();
                        }
                        repWeekRd.Close();
                        vconn.Close();

                        // Monthly rows must match both the current HH:mm and dayOfMon, again with
                        // Report rows first, then Custom rows, and readers closed afterward.
                        SqlCommand repMonthCmd = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Report WHERE Monthly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime" +
                            " AND DayOfMonth = @DayOfMonth", vconn);
                        repMonthCmd.Parameters.AddWithValue("@PrintTime", timeNow);
                        repMonthCmd.Parameters.AddWithValue("@DayOfMonth", dayOfMon);
                        vconn.Open();
                        SqlDataReader repMonthRd = repMonthCmd.ExecuteReader();
                        if (repMonthRd.HasRows)
                        {
                            while (repMonthRd.Read())
                            {
                                conns.RptFile = repMonthRd.GetString(0);
                                conns.RptCategory = repMonthRd.GetString(1);

                                ReportGenerationThread toRun = new ReportGenerationThread();
                                toRun.GenerateReport(conns.RptFile, false, conns.RptCategory);
                            }
                        }
                        {
                            // Same rule as the daily Custom query, on a separate connection.
                            SqlConnection customConn = new SqlConnection(conns.ConnString);
                            SqlCommand customCmd = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Custom WHERE Monthly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime" +
                                " AND DayOfMonth = @DayOfMonth", customConn);
                            customCmd.Parameters.AddWithValue("@PrintTime", timeNow);
                            customCmd.Parameters.AddWithValue("@DayOfMonth", dayOfMon);
                            customConn.Open();
                            SqlDataReader customRd = customCmd.ExecuteReader();
                            if (customRd.HasRows)
                            {
                                while (customRd.Read())
                                {
                                    conns.RptFile = customRd.GetString(0);
                                    conns.RptCategory = customRd.GetString(1);

                                    ReportGenerationThread toRun = new ReportGenerationThread();
                                    toRun.GenerateReport(conns.RptFile, true, conns.RptCategory);
                                }
                            }
                            customRd.Close();
                            customConn.Close();
                        }
                        repMonthRd.Close();
                        vconn.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Because ConnectionInfo is backed by static fields, the new object still
                    // holds the RptFile last set. The message therefore names the report most
                    // recently started, or one from an earlier cycle if the failure came before
                    // any row was read.
                    conns = new ConnectionInfo();
                    timerCheckReports.Start();
                    // The entry goes to the Application log under source ValsaLio at Warning
                    // level, not to AutoReportsLog.
                    WriteEventToWindowsLog("ValsaLio", conns.RptFile + " failed. Message: " + ex.Message);
                }
            }
            finally
            {
                // Runs after success, after a caught failure, and after the early return for a
                // minute already checked.
                timerCheckReports.Start();
            }
        }

        /// <summary>
        /// Decodes one character at a time. Each character is encoded in the system's default ANSI
        /// code page, and 114 is subtracted from its first byte to give the output character; for
        /// example, a character whose code-page byte is 200 becomes character 86. A byte below 114
        /// gives a negative number, which the unchecked cast to char wraps to a value near 65535.
        /// An empty input returns an empty string.
        /// </summary>
        private string decryptAC(string strValue)
        {
            string strReturn = string.Empty;
            StringBuilder sb = new StringBuilder(10);
            GetLocaleInfo(GetSystemDefaultLCID(), LOCALE_IDEFAULTANSICODEPAGE, sb, 10);

            for (int i = 0; i < strValue.Length; i++)
            {
                char pwd = strValue[i];
                char[] chars = new char[] { pwd };

                // The encoding is looked up again for every character, from the code page number
                // that GetLocaleInfo wrote as text into sb. Convert.ToInt32 throws if that text is
                // not a number.
                System.Text.Encoding fromENC = System.Text.Encoding.GetEncoding(Convert.ToInt32(sb.ToString()));
                byte[] byteArray = fromENC.GetBytes(chars);
                char decodedChar = (char)(byteArray[0] - 114);
                strReturn += decodedChar.ToString();
            }
            return strReturn;
        }

        /// <summary>
        /// Parses the input with the current culture and returns year, month and day joined by
        /// commas without leading zeros, so month 3 and day 5 end in ",3,5". Text it cannot parse
        /// throws FormatException.
        /// </summary>
        private string CrDateToStr(string strDateIn)
        {
            DateTime dt = Convert.ToDateTime(strDateIn);
            string strDay = dt.Day.ToString();
            string strMonth = dt.Month.ToString();
            string strYear = dt.Year.ToString();

            string strDate = strYear + "," + strMonth + "," + strDay;
            return strDate;
        }

        public void WriteEventToWindowsLog(string strMyApp, string strEvent)
        { //writes a warning to the Windows Application log, Source = strMyApp
            // A missing source is registered to the Application log. Because ELog.Log is not set,
            // a source that already exists under another log sends its entries to that log
            // instead.
            if (!EventLog.SourceExists(strMyApp))
                EventLog.CreateEventSource(strMyApp, "Application");

            EventLog ELog = new EventLog();
            ELog.Source = strMyApp;
            ELog.WriteEntry(strEvent, EventLogEntryType.Warning);
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container when there is one, then lets ServiceBase release its
            // own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoReportsLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.AutoReportsLog)).BeginInit();
            // 
            // AutoReportsLog
            // 
            this.AutoReportsLog.Log = "AC Auto Reports Log";
            this.AutoReportsLog.Source = "ValsaLio_Log";
            // 
            // ValsaLio
            // 
            this.ServiceName = "ValsaLio";
        }
        #endregion

    }
}
