/*
 * Holds the settings that ValsaLio passes between its steps: database connection values read once
 * from the registry, mail and company values reloaded from the Company table on each timer cycle,
 * options read from Paths.ini, and the name and category of the report being started. ValsaLio
 * creates a new ConnectionInfo wherever it needs one. Because every property reads and writes a
 * static field, each of those objects sees values set by the others, including values left from
 * earlier cycles. The properties do no checking or locking: a setter stores whatever it is given,
 * including null, and a getter returns the last stored value.
 */
namespace ValsaLio
{
    /// <summary>
    /// Every backing field is static, so all instances share one set of values. new
    /// ConnectionInfo() resets nothing, and a value set through any instance is seen by all others.
    /// The ValsaLio constructor fills the connection fields once for the whole process.
    /// </summary>
    public sealed class ConnectionInfo
    {
        /// <summary>
        /// Set on each cycle from Company.Name. OnElapsedTime compares it with one fixed company
        /// name to decide whether the active server is matched against a fixed name or against this
        /// machine's name.
        /// </summary>
        private static string companyName;
        private static string serverName;
        /// <summary>
        /// Used in the connection string only when winAuth is not "1".
        /// </summary>
        private static string dbUserName;
        /// <summary>
        /// Holds the text that decryptAC returns for the registry PASSWORD value, not the stored
        /// value itself.
        /// </summary>
        private static string dbPassword;
        private static string databaseName;
        /// <summary>
        /// Kept as text. Exactly "1" selects integrated security, and any other value, including an
        /// empty one, selects a SQL login with dbUserName and dbPassword.
        /// </summary>
        private static string winAuth;
        /// <summary>
        /// Built in the ValsaLio constructor from the registry values; every database call in the
        /// service reads it from here.
        /// </summary>
        private static string connString;
        /// <summary>
        /// rptPath and rptCustomPath come from the registry values Reports and Custom, read once in
        /// the ValsaLio constructor.
        /// </summary>
        private static string rptPath;
        private static string rptCustomPath;
        /// <summary>
        /// rptFile and rptCategory are overwritten for every matched Report or Custom row just
        /// before GenerateReport is called. After a cycle they hold the last matched row, so the
        /// cycle's error message names that report even when it came from an earlier cycle.
        /// </summary>
        private static string rptFile;
        private static string rptCategory;
        private static string startDt;
        private static string endDt;
        private static string startRg1;
        private static string endRg1;
        private static string startRg2;
        private static string endRg2;
        private static string taskNo;
        private static string supplier;
        private static string emailAddress;
        private static string emailSubject;
        private static bool isSMTPEmail;
        /// <summary>
        /// sMTPPassword, sMTPUserID, sMTPServer and sMTPFromAddress are reloaded on each cycle from
        /// Company, with NULL columns read as empty strings. When there are several Company rows,
        /// the last row read wins.
        /// </summary>
        private static string sMTPPassword;
        private static string sMTPUserID;
        private static string sMTPServer;
        private static string sMTPFromAddress;
        /// <summary>
        /// Read with GetInt32, so the Company.SMTPPort column must be an int; a NULL value becomes
        /// 25.
        /// </summary>
        private static int sMTPPort;
        /// <summary>
        /// Read with GetBoolean from Company.SSL; a NULL value becomes false.
        /// </summary>
        private static bool sSL;
        /// <summary>
        /// Filled from the same Company.Name column as companyName, so the two match after each
        /// cycle that reads a Company row.
        /// </summary>
        private static string strCompanyName;
        private static string rptDateField;
        private static string rptField1;
        private static string rptField2;
        private static int isDateRange;
        private static string exportFileType;
        private static string exportLocation;
        /// <summary>
        /// True only when keepReports in Paths.ini is exactly "1". When Paths.ini is absent, the
        /// value from an earlier cycle stays, which is false before any cycle has set it.
        /// </summary>
        private static bool keepFiles;
        /// <summary>
        /// The raw resetTime text from Paths.ini, at most 9 characters. An empty value is treated
        /// as 23:59 when OnElapsedTime compares it with the current HH:mm.
        /// </summary>
        private static string timeToReset;
        private static string exceptionMessage;
        /// <summary>
        /// When true, a cycle skips every Report and Custom query; a NULL column reads as false.
        /// </summary>
        private static bool autoReportsOff;

        public string CompanyName
        {
            get
            { return companyName; }
            set
            { companyName = value; }
        }

        public string ServerName
        {
            get
            { return serverName; }
            set
            { serverName = value; }
        }

        public string DbUserName
        {
            get
            { return dbUserName; }
            set
            { dbUserName = value; }
        }

        public string DbPassword
        {
            get
            { return dbPassword; }
            set
            { dbPassword = value; }
        }

        public string DatabaseName
        {
            get
            { return databaseName; }
            set
            { databaseName = value; }
        }

        public string WinAuth
        {
            get
            { return winAuth; }
            set
            { winAuth = value; }
        }

        public string ConnString
        {
            get
            { return connString; }
            set
            { connString = value; }
        }

        public string RptPath
        {
            get
            { return rptPath; }
            set
            { rptPath = value; }
        }

        public string RptCustomPath
        {
            get
            { return rptCustomPath; }
            set
            { rptCustomPath = value; }
        }

        public string RptFile
        {
            get
            { return rptFile; }
            set
            { rptFile = value; }
        }

        public string RptCategory
        {
            get
            { return rptCategory; }
            set
            { rptCategory = value; }
        }

        public string StartDt
        {
            get
            { return startDt; }
            set
            { startDt = value; }
        }

        public string EndDt
        {
            get
            { return endDt; }
            set
            { endDt = value; }
        }

        public string StartRg1
        {
            get
            { return startRg1; }
            set
            { startRg1 = value; }
        }

        public string EndRg1
        {
            get
            { return endRg1; }
            set
            { endRg1 = value; }
        }

        public string StartRg2
        {
            get
            { return startRg2; }
            set
            { startRg2 = value; }
        }

        public string EndRg2
        {
            get
            { return endRg2; }
            set
            { endRg2 = value; }
        }

        public string TaskNo
        {
            get
            { return taskNo; }
            set
            { taskNo = value; }
        }

        public string Supplier
        {
            get
            { return supplier; }
            set
            { supplier = value; }
        }

        public string EmailAddress
        {
            get
            { return emailAddress; }
            set
            { emailAddress = value; }
        }

        public string EmailSubject
        {
            get
            { return emailSubject; }
            set
            { emailSubject = value; }
        }

        public bool IsSMTPEmail
        {
            get
            { return isSMTPEmail; }
            set
            { isSMTPEmail = value; }
        }

        public string SMTPPassword
        {
            get
            { return sMTPPassword; }
            set
            { sMTPPassword = value; }
        }

        public string SMTPUserID
        {
            get
            { return sMTPUserID; }
            set
            { sMTPUserID = value; }
        }

        public string SMTPServer
        {
            get
            { return sMTPServer; }
            set
            { sMTPServer = value; }
        }

        public string SMTPFromAddress
        {
            get
            { return sMTPFromAddress; }
            set
            { sMTPFromAddress = value; }
        }

        public int SMTPPort
        {
            get
            { return sMTPPort; }
            set
            { sMTPPort = value; }
        }

        public bool SSL
        {
            get
            { return sSL; }
            set
            { sSL = value; }
        }

        public string StrCompanyName
        {
            get
            { return strCompanyName; }
            set
            { strCompanyName = value; }
        }

        public string RptDateField
        {
            get
            { return rptDateField; }
            set
            { rptDateField = value; }
        }

        public string RptField1
        {
            get
            { return rptField1; }
            set
            { rptField1 = value; }
        }

        public string RptField2
        {
            get
            { return rptField2; }
            set
            { rptField2 = value; }
        }

        public int IsDateRange
        {
            get
            { return isDateRange; }
            set
            { isDateRange = value; }
        }

        public string ExportFileType
        {
            get
            { return exportFileType; }
            set
            { exportFileType = value; }
        }

        public string ExportLocation
        {
            get
            { return exportLocation; }
            set
            { exportLocation = value; }
        }

        public bool KeepFiles
        {
            get
            { return keepFiles; }
            set
            { keepFiles = value; }
        }

        public string TimeToReset
        {
            get
            { return timeToReset; }
            set
            { timeToReset = value; }
        }

        public string ExceptionMessage
        {
            get
            { return exceptionMessage; }
            set
            { exceptionMessage = value; }
        }

        public bool AutoReportsOff
        {
            get
            { return autoReportsOff; }
            set
            { autoReportsOff = value; }
        }
    }
}
