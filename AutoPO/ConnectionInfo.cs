/*
 * Holds database connection, report, email and SMTP settings in static fields behind instance
 * properties, so every ConnectionInfo instance reads and writes one shared set of values for the
 * whole process. A value assigned through one instance is seen through all others and stays until
 * overwritten, so whichever code assigns a property last wins. No property validates what it is
 * given.
 */
namespace AutoPO
{
    public sealed class ConnectionInfo
    {
        /// <summary>
        /// These fields are static, so new ConnectionInfo() gets no fresh values but shares them;
        /// unset strings stay null, and the bool and int fields start as false and 0.
        /// </summary>
        private static string serverName;
        private static string dbUserName;
        private static string dbPassword;
        private static string databaseName;
        private static string connString;
        private static string rptPath;
        private static string rptCustomPath;
        private static string rptFile;
        private static string taskNo;
        private static string supplier;
        private static string emailAddress;
        private static string emailSubject;
        private static bool isSMTPEmail;
        private static string sMTPPassword;
        private static string sMTPUserID;
        private static string sMTPServer;
        private static string sMTPFromAddress;
        /// <summary>
        /// Accepts any integer with no range check, and reads as 0 until something assigns it.
        /// </summary>
        private static int sMTPPort;
        private static bool sSL;
        private static string strCompanyName;

        /// <summary>
        /// Every getter and setter here passes straight through to its static field, so an instance
        /// is only a handle onto the shared state.
        /// </summary>
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }
        public string DbUserName
        {
            get { return dbUserName; }
            set { dbUserName = value; }
        }
        public string DbPassword
        {
            get { return dbPassword; }
            set { dbPassword = value; }
        }
        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }
        /// <summary>
        /// Stored on its own: assigning ServerName, DatabaseName or the credentials does not
        /// rebuild this string, so callers must keep them consistent.
        /// </summary>
        public string ConnString
        {
            get { return connString; }
            set { connString = value; }
        }
        public string RptPath
        {
            get { return rptPath; }
            set { rptPath = value; }
        }
        public string RptCustomPath
        {
            get { return rptCustomPath; }
            set { rptCustomPath = value; }
        }
        public string RptFile
        {
            get { return rptFile; }
            set { rptFile = value; }
        }
        public string TaskNo
        {
            get { return taskNo; }
            set { taskNo = value; }
        }
        public string Supplier
        {
            get { return supplier; }
            set { supplier = value; }
        }
        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }
        public string EmailSubject
        {
            get { return emailSubject; }
            set { emailSubject = value; }
        }
        public bool IsSMTPEmail
        {
            get { return isSMTPEmail; }
            set { isSMTPEmail = value; }
        }
        public string SMTPPassword
        {
            get { return sMTPPassword; }
            set { sMTPPassword = value; }
        }
        public string SMTPUserID
        {
            get { return sMTPUserID; }
            set { sMTPUserID = value; }
        }
        public string SMTPServer
        {
            get { return sMTPServer; }
            set { sMTPServer = value; }
        }
        public string SMTPFromAddress
        {
            get { return sMTPFromAddress; }
            set { sMTPFromAddress = value; }
        }
        public int SMTPPort
        {
            get { return sMTPPort; }
            set { sMTPPort = value; }
        }
        public bool SSL
        {
            get { return sSL; }
            set { sSL = value; }
        }    
        public string StrCompanyName
        {
            get { return strCompanyName; }
            set { strCompanyName = value; }
        }
    }
}
