/*
 * Runs one scheduled Crystal Reports job from start to finish. GenerateReport reads the job's
 * settings row from SQL Server into instance fields, replaces the stored dates when a relative
 * date mode is set, and asks syscolumns whether each range field's values should be quoted. It
 * then loads the .rpt file, logs it on, sets the "name" parameter through
 * SetCurrentValuesForParameterField, and appends date and range clauses to the record selection
 * formula, using CrDateToStr to format the dates. The finished report is printed, exported to
 * disk, or exported and mailed to each recipient, as the settings ask, and any exception raised
 * along the way is caught and written out by WriteEventToWindowsLog.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using System.Data.SqlClient;
using System.IO;
using System.Net.Mail;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Drawing.Printing;

namespace ValsaLio
{
    /// <summary>
    /// The fields hold the settings of the report being run. GenerateReport overwrites them from
    /// the settings row it reads, and two calls on one instance share them.
    /// </summary>
    public class ReportGenerationThread
    {
        private string rptName;
        /// <summary>
        /// Date mode from ADateRange: 1 is today, 2 is yesterday, 3 is seven days back to today and
        /// 4 is thirty days back to today. Any other value, including 0, keeps the stored StartDt
        /// and EndDt.
        /// </summary>
        private int IsDateRange;
        /// <summary>
        /// Dates are held as current-culture short date strings, or "" when not set. When a date
        /// field is configured, a non-empty date turns into a date clause in the selection formula.
        /// </summary>
        private string StartDt;
        private string EndDt;
        /// <summary>
        /// Range bounds are kept as text and pasted into the formula as they are. A pair only has
        /// an effect when its field, RptField1 or RptField2, is set.
        /// </summary>
        private string StartRg1;
        private string EndRg1;
        private string StartRg2;
        private string EndRg2;
        /// <summary>
        /// Output switches. Any combination may be on, and each one runs on its own against the
        /// same loaded report.
        /// </summary>
        private bool ToPrint;
        private bool ToEmail;
        private bool ToFile;
        /// <summary>
        /// When set, the output name is ExportFileName used as a folder, plus the report name and a
        /// timestamp. Otherwise ExportFileName is the whole path without its extension.
        /// </summary>
        private bool AutoGenerateName;
        private string EmailAddress;
        /// <summary>
        /// Path stem for exports, with the extension taken from ExportFileType. For example, stem
        /// C:\Out\Sales with type "PDF" gives C:\Out\Sales.pdf.
        /// </summary>
        private string ExportFileName;
        private string ExportFileType;
        /// <summary>
        /// Crystal field names in Table.Field form, without braces. RptField1 and RptField2 need a
        /// dot so that Split yields the table and column for the syscolumns lookup.
        /// </summary>
        private string RptDateField;
        private string RptField1;
        private string RptField2;
        private string RptCategory;
        private string RptDesc;
        /// <summary>
        /// True when range values go into the formula unquoted. These flags are set from the
        /// column's xtype after the settings read.
        /// </summary>
        private bool IsRange1Numeric;
        private bool IsRange2Numeric;


        public ReportGenerationThread()
        {
        }

        /// <summary>
        /// Returns the name that a fresh PrinterSettings reports, which is the system default
        /// printer, or "" if reading it throws.
        /// </summary>
        public static string DefaultPrinterName()
        {
            string strDefaultPrinter = null;
            PrinterSettings settings = new PrinterSettings();
            try
            {
                strDefaultPrinter = settings.PrinterName;
            }
            catch (Exception)
            {
                strDefaultPrinter = "";
            }
            finally
            {
                settings = null;
            }
            return strDefaultPrinter;
        }

        public void GenerateReport(string theRptName, bool IsCustom, string theRptCategory)
        {
            try
            {
                rptName = theRptName;

                ConnectionInfo ConnInfo = new ConnectionInfo();

                string tblName = "";
                // Only these two table names can reach the concatenated FROM clause. The name and
                // group values are passed in as parameters.
                if (IsCustom)
                {
                    tblName = "Custom";
                }
                else 
                {
                    tblName = "Report";
                }
                
                SqlConnection conn = new SqlConnection(ConnInfo.ConnString);

                // Columns are read by position below, so the select list order must stay in step
                // with the GetXxx indexes. ISNULL keeps every column non-null, so GetString and
                // GetBoolean never meet DBNull.
                SqlCommand settingsCmd = new SqlCommand("SELECT ISNULL(Name, ''), ISNULL(ADateRange, 0), ISNULL(CONVERT(VARCHAR, AStartDate, 101), ''), ISNULL(CONVERT(VARCHAR, AEndDate, 101), ''), ISNULL(AStartRange1, ''), ISNULL(AEndRange1, ''), ISNULL(AStartRange2, ''), ISNULL(AEndRange2, ''), ISNULL(ToPrint, 0), ISNULL(ToEmail, 0), ISNULL(ToFile, 0), ISNULL(AutoGenerateName, 0), ISNULL(EmailAddress, ''), ISNULL(FileName, ''), ISNULL(FileType, ''), ISNULL(DateField, ''), ISNULL(Field1, ''), ISNULL(Field2, ''), ISNULL(MyGroup, ''), ISNULL(Description, '') FROM " + tblName + " WHERE Name = @Name AND MyGroup = @MyGroup", conn);
                settingsCmd.Parameters.AddWithValue("@Name", rptName ?? "");
                settingsCmd.Parameters.AddWithValue("@MyGroup", theRptCategory ?? "");

                conn.Open();
                SqlDataReader dr;
                dr = settingsCmd.ExecuteReader();
                // If several rows match, the loop leaves the last row's values in the fields. If
                // none match, the fields keep whatever they held before; on a new instance the
                // strings are null, and RptField1.Length below throws into the outer catch.
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        IsDateRange = dr.GetInt32(1);
                        // Style 101 text is month first in every culture, so it becomes this
                        // culture's short date, the form the modes below and CrDateToStr use.
                        StartDt = dr.GetString(2) == "" ? "" : DateTime.ParseExact(dr.GetString(2), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToShortDateString();
                        EndDt = dr.GetString(3) == "" ? "" : DateTime.ParseExact(dr.GetString(3), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToShortDateString();
                        StartRg1 = dr.GetString(4);
                        EndRg1 = dr.GetString(5);
                        StartRg2 = dr.GetString(6);
                        EndRg2 = dr.GetString(7);
                        ToPrint = dr.GetBoolean(8);
                        ToEmail = dr.GetBoolean(9);
                        ToFile = dr.GetBoolean(10);
                        AutoGenerateName = dr.GetBoolean(11);
                        EmailAddress = dr.GetString(12);
                        ExportFileName = dr.GetString(13);
                        ExportFileType = dr.GetString(14);
                        RptDateField = dr.GetString(15);
                        RptField1 = dr.GetString(16);
                        RptField2 = dr.GetString(17);
                        RptCategory = dr.GetString(18);
                        RptDesc = dr.GetString(19);
                    }
                }
                // The settings connection is closed here; each later query opens its own
                // connection.
                dr.Close();
                conn.Close();


                // An empty FileName makes the export stem the root of C: plus the report name
                // without ".rpt", so Sales.rpt gives C:\Sales.
                if (ExportFileName == "") ExportFileName = "C:\\" + rptName.Replace(".rpt", "");
                // For one particular company name, the stem moves under a fixed folder, overriding
                // both the stored stem and the default stem.
                if (ConnInfo.CompanyName == "Contoso Depot") ExportFileName = "C:\\ReportsToBeDeleted\\" + rptName.Replace(".rpt", "");

                char[] splitter = { '.' };
                string[] split;

                string tbl = "";
                string fld = "";

                // "Orders.Amount" splits into table Orders and column Amount. An empty RptField1
                // leaves both blank, and a value without a dot makes split[1] throw.
                if (RptField1.Length > 0)
                {
                    split = RptField1.Split(splitter);
                    tbl = split[0];
                    fld = split[1];
                }

                // The relative modes override any dates read from the row. They use DateTime.Now
                // at run time; mode 3, for example, starts seven days back and ends today.
                switch (IsDateRange) 
                {
                    case (1):
                        StartDt = DateTime.Now.Date.ToShortDateString();
                        EndDt = DateTime.Now.Date.ToShortDateString();
                        break;
                    case (2):
                        StartDt = DateTime.Now.AddDays(-1).Date.ToShortDateString();
                        EndDt = DateTime.Now.AddDays(-1).Date.ToShortDateString();
                        break;
                    case (3):
                        StartDt = DateTime.Now.AddDays(-7).Date.ToShortDateString();
                        EndDt = DateTime.Now.Date.ToShortDateString();
                        break;
                    case (4):
                        StartDt = DateTime.Now.AddDays(-30).Date.ToShortDateString();
                        EndDt = DateTime.Now.Date.ToShortDateString();
                        break;
                }

                SqlConnection columnConn = new SqlConnection(ConnInfo.ConnString);
                // The table name is joined inside OBJECT_ID as text, while both values still
                // travel as parameters. ExecuteScalar returns null when no column matches, and
                // Convert.ToInt32(null) gives 0, which falls to the default branch.
                SqlCommand columnTypeCmd = new SqlCommand("SELECT  xtype FROM dbo.syscolumns WHERE(id = OBJECT_ID(N'[dbo].[' + @Table + N']')) AND (name = @Field)", columnConn);
                columnTypeCmd.Parameters.AddWithValue("@Table", tbl);
                columnTypeCmd.Parameters.AddWithValue("@Field", fld);
                columnConn.Open();
                int columnType = Convert.ToInt32(columnTypeCmd.ExecuteScalar());
                // The five listed xtype codes make the range compare as quoted text. Every other
                // code, including 0 from a lookup that found nothing, leaves the values unquoted.
                switch (columnType)
                {
                    case (167):
                    case (35):
                    case (175):
                    case (231):
                    case (104):
                        IsRange1Numeric = false;
                        break;
                    default:
                        IsRange1Numeric = true;
                        break;
                }
                columnConn.Close();

                if (RptField2.Length > 0)
                {
                    split = RptField2.Split(splitter);
                    tbl = split[0];
                    fld = split[1];
                }

                // The same type check as for the first field, this time setting IsRange2Numeric on
                // a new connection.
                columnConn = new SqlConnection(ConnInfo.ConnString);
                columnTypeCmd = new SqlCommand("SELECT  xtype FROM dbo.syscolumns WHERE(id = OBJECT_ID(N'[dbo].[' + @Table + N']')) AND (name = @Field)", columnConn);
                columnTypeCmd.Parameters.AddWithValue("@Table", tbl);
                columnTypeCmd.Parameters.AddWithValue("@Field", fld);
                columnConn.Open();
                columnType = Convert.ToInt32(columnTypeCmd.ExecuteScalar());
                switch (columnType)
                {
                    case (167):
                    case (35):
                    case (175):
                    case (231):
                    case (104):
                        IsRange2Numeric = false;
                        break;
                    default:
                        IsRange2Numeric = true;
                        break;
                }
                columnConn.Close();

                string strReportFilePath = "";
                // Custom reports load from RptCustomPath and the others from RptPath. In both
                // cases the file name is ConnInfo.RptFile, not rptName.
                if (IsCustom)
                {
                    strReportFilePath = ConnInfo.RptCustomPath + "\\" + ConnInfo.RptFile;
                }
                else
                {
                    strReportFilePath = ConnInfo.RptPath + "\\" + ConnInfo.RptFile;
                }
                string sRecordFormula = "";
                string sSubTitle = "";

                TableLogOnInfo logOnInfo = new TableLogOnInfo();


                // WinAuth "1" selects integrated security for every table. Any other value logs on
                // with the stored user name and password.
                if (ConnInfo.WinAuth == "1")
                {
                    logOnInfo.ConnectionInfo.IntegratedSecurity = true;
                }
                else
                {
                    logOnInfo.ConnectionInfo.UserID = ConnInfo.DbUserName;
                    logOnInfo.ConnectionInfo.Password = ConnInfo.DbPassword;
                }

                logOnInfo.ConnectionInfo.ServerName = ConnInfo.ServerName;
                logOnInfo.ConnectionInfo.DatabaseName = ConnInfo.DatabaseName;

                ConnInfo.ExceptionMessage = strReportFilePath;
                // The try/finally closes and disposes the loaded document even when a later step
                // throws. The exception still reaches the outer catch.
                ReportDocument CrPrintReport = new ReportDocument();
                try
                {
                    CrPrintReport.Load(strReportFilePath);

                    // SetDatabaseLogon sets credentials for the report as a whole. The loop then
                    // applies logOnInfo, including server and database, to each table.
                    CrPrintReport.SetDatabaseLogon(ConnInfo.DbUserName, ConnInfo.DbPassword, ConnInfo.ServerName, ConnInfo.DatabaseName);

                    for (int i = 0; i < CrPrintReport.Database.Tables.Count; i++)
                    {
                        CrPrintReport.Database.Tables[i].ApplyLogOnInfo(logOnInfo);
                    }

                    // The company name is the only value passed. SetCurrentValuesForParameterField
                    // applies it to the report's "name" parameter.
                    ArrayList arrayList = new ArrayList();
                    arrayList.Add(ConnInfo.StrCompanyName);
                    SetCurrentValuesForParameterField(CrPrintReport, arrayList, true);

                    sRecordFormula = CrPrintReport.DataDefinition.RecordSelectionFormula;
                    // A formula made of just a line break counts as empty, so the first added
                    // clause does not start with " and ".
                    if (sRecordFormula == "\r\n") sRecordFormula = "";
                    // This needs a date field and at least one date, and both dates must then
                    // parse, because CrDateToStr("") throws and aborts the run. For example, field
                    // Orders.Date with dates giving y,3,1 and y,3,31 produces {Orders.Date} in
                    // Date(DateTime(y,3,1, 0, 0, 0)) to Date(DateTime(y,3,31, 0, 0, 0)).
                    if ((StartDt.Length > 0 || EndDt.Length > 0) && RptDateField != "")
                    {
                        if (sRecordFormula.Length > 0) sRecordFormula += " and "; else sRecordFormula = "";
                        string theStrtDt = CrDateToStr(StartDt);
                        string theEndDt = CrDateToStr(EndDt);
                        sRecordFormula += "{" + RptDateField + "} in Date(DateTime(" + theStrtDt + ", 0, 0, 0)) to Date(DateTime(" + theEndDt + ", 0, 0, 0))";
                        // The subtitle is a Crystal string literal, so it carries its own double
                        // quotes around the text and the two short dates.
                        sSubTitle = "\"From " + StartDt + " to " + EndDt + "\"";
                    }
                    if ((StartRg1.Length > 0 || EndRg1.Length > 0) && RptField1 != "")
                    {
                        if (sRecordFormula.Length > 0) sRecordFormula += " and "; else sRecordFormula = "";
                        // Numeric fields get bare values, as in {Orders.Amount} >= 10 and {
                        // Orders.Amount} <= 99. Text fields wrap each bound in single quotes.
                        if (IsRange1Numeric)
                        {
                            sRecordFormula += "{" + RptField1 + "} >= " + StartRg1 + " and { " + RptField1 + "} <= " + EndRg1;
                        }
                        else
                        {
                            sRecordFormula += "{" + RptField1 + "} >= '" + StartRg1 + "' and { " + RptField1 + "} <= '" + EndRg1 + "'";
                        }
                    }
                    if ((StartRg2.Length > 0 || EndRg2.Length > 0) && RptField2 != "")
                    {
                        if (sRecordFormula.Length > 0) sRecordFormula += " and "; else sRecordFormula = "";
                        if (IsRange2Numeric)
                        {
                            sRecordFormula += "{" + RptField2 + "} >= " + StartRg2 + " and { " + RptField2 + "} <= " + EndRg2;
                        }
                        else
                        {
                            sRecordFormula += "{" + RptField2 + "} >= '" + StartRg2 + "' and { " + RptField2 + "} <= '" + EndRg2 + "'";
                        }
                    }

                    CrPrintReport.DataDefinition.RecordSelectionFormula = sRecordFormula;
                    // The subtitle formula is set on every run. Without a date clause, it becomes
                    // the empty string.
                    CrPrintReport.DataDefinition.FormulaFields["subtitle"].Text = sSubTitle;

                    ExportFormatType theExportFormatType = ExportFormatType.NoFormat;
                    string filenameext = "";

                    // An unknown or empty ExportFileType leaves NoFormat and no extension. Several
                    // names share CharacterSeparatedValues and differ only in separator and
                    // extension, which are set below.
                    switch (ExportFileType) 
                    {
                        case ("PDF"):
                            theExportFormatType = ExportFormatType.PortableDocFormat;
                            filenameext = ".pdf";
                            break;
                        case ("Text"):
                            theExportFormatType = ExportFormatType.Text;
                            filenameext = ".txt";
                            break;
                        case ("CharacterSeparated"):
                            theExportFormatType = ExportFormatType.CharacterSeparatedValues;
                            filenameext = ".txt";
                            break;
                        case ("CrystalReportRPT"):
                            theExportFormatType = ExportFormatType.CrystalReport;
                            filenameext = ".rpt";
                            break;
                        
                        case ("Csv"):
                            theExportFormatType = ExportFormatType.CharacterSeparatedValues;
                            filenameext = ".csv";
                            break;
                        case ("ExcelXLS"):
                            theExportFormatType = ExportFormatType.Excel;
                            filenameext = ".xls";
                            break;
                        case ("RTF"):
                            theExportFormatType = ExportFormatType.RichText;
                            filenameext = ".rtf";
                            break;
                        case ("TabSeparated"):
                            theExportFormatType = ExportFormatType.CharacterSeparatedValues;
                            filenameext = ".txt";
                            break;
                        case ("TabSeparatedText"):
                            theExportFormatType = ExportFormatType.TabSeperatedText;
                            filenameext = ".txt";
                            break;
                        case ("WordForWindows"):
                            theExportFormatType = ExportFormatType.WordForWindows;
                            filenameext = ".doc";
                            break;
                        case ("XML"):
                            theExportFormatType = ExportFormatType.Xml;
                            filenameext = ".xml";
                            break;
                        case ("Excel (Data Only)"):
                            theExportFormatType = ExportFormatType.ExcelRecord;
                            filenameext = ".xls";
                            break;
                    }

                    if (ToPrint)
                    {
                        // A new PrinterSettings names the default printer. PrintToPrinter then
                        // sends one collated copy of pages 1 through 9999.
                        PrinterSettings printSettings = new PrinterSettings();
                        CrPrintReport.PrintOptions.PrinterName = printSettings.PrinterName;
                        CrPrintReport.PrintToPrinter(1, true, 1, 9999);
                    }

                    if (ToFile)
                    {
                        string theFileName = "";
                        // The timestamp parts are added without padding or separators, so month 1
                        // day 12 and month 11 day 2 both contribute "112". A run at 9:05:07 ends
                        // the name in 957 followed by the extension.
                        if (AutoGenerateName)
                        {
                            theFileName = ExportFileName + "\\" + rptName.Replace(".rpt", "") + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Year.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + filenameext;
                        }
                        else
                        {
                            theFileName = ExportFileName + filenameext;
                        }
                        ExportOptions CrExportOptions = new ExportOptions();
                        CrExportOptions.ExportFormatType = theExportFormatType;
                        DiskFileDestinationOptions CrDiskFileDestinationOptions = new DiskFileDestinationOptions();
                        CrExportOptions.ExportDestinationType = ExportDestinationType.DiskFile;
                        CrDiskFileDestinationOptions.DiskFileName = theFileName;
                        // Only the three separator-based types get explicit options. Fields are
                        // quoted with a double quote and separated by a comma for Csv, a pipe for
                        // CharacterSeparated and a tab for TabSeparated.
                        if (ExportFileType == "Csv" || ExportFileType == "CharacterSeparated" || ExportFileType == "TabSeparated")
                        {
                            CharacterSeparatedValuesFormatOptions CrCharacterSeparatedValuesFormatOptions = ExportOptions.CreateCharacterSeparatedValuesFormatOptions();
                            CrCharacterSeparatedValuesFormatOptions.Delimiter = "\"";
                            if (ExportFileType == "Csv")
                                CrCharacterSeparatedValuesFormatOptions.SeparatorText = ",";
                            else if (ExportFileType == "CharacterSeparated")
                                CrCharacterSeparatedValuesFormatOptions.SeparatorText = "|";
                            else
                                CrCharacterSeparatedValuesFormatOptions.SeparatorText = "\t";
                            CrExportOptions.ExportFormatOptions = CrCharacterSeparatedValuesFormatOptions;
                        }
                        CrExportOptions.ExportDestinationOptions = CrDiskFileDestinationOptions;
                        CrPrintReport.Export(CrExportOptions);
                    }

                    if (ToEmail)
                    {
                        string theFileName = "";
                        if (AutoGenerateName)
                        {
                            // As in the file branch above, ExportFileName is treated as a folder.
                            theFileName = ExportFileName + "\\" + rptName.Replace(".rpt", "") + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Year.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + filenameext;
                        }
                        else
                        {
                            theFileName = ExportFileName + filenameext;
                        }
                        ExportOptions CrExportOptions = new ExportOptions();
                        DiskFileDestinationOptions CrDiskFileDestinationOptions = new DiskFileDestinationOptions();
                        CrExportOptions.ExportDestinationType = ExportDestinationType.DiskFile;
                        CrExportOptions.ExportFormatType = theExportFormatType;
                        CrDiskFileDestinationOptions.DiskFileName = theFileName;
                        if (ExportFileType == "Csv" || ExportFileType == "CharacterSeparated" || ExportFileType == "TabSeparated")
                        {
                            CharacterSeparatedValuesFormatOptions CrCharacterSeparatedValuesFormatOptions = ExportOptions.CreateCharacterSeparatedValuesFormatOptions();
                            CrCharacterSeparatedValuesFormatOptions.Delimiter = "\"";
                            if (ExportFileType == "Csv")
                                CrCharacterSeparatedValuesFormatOptions.SeparatorText = ",";
                            else if (ExportFileType == "CharacterSeparated")
                                CrCharacterSeparatedValuesFormatOptions.SeparatorText = "|";
                            else
                                CrCharacterSeparatedValuesFormatOptions.SeparatorText = "\t";
                            CrExportOptions.ExportFormatOptions = CrCharacterSeparatedValuesFormatOptions;
                        }

                        CrExportOptions.ExportDestinationOptions = CrDiskFileDestinationOptions;

                        // Any existing file of that name is removed first, so the attachment is
                        // this run's export.
                        FileInfo oldExport = new FileInfo(theFileName);
                        if (oldExport.Exists)
                        {
                            oldExport.Delete();
                        }

                        CrPrintReport.Export(CrExportOptions);

                        // Send Email
                        char sep = ',';
                        // If the list holds any semicolon, it is split on semicolons, otherwise on
                        // commas, so "a;b,c" gives "a" and "b,c". Each entry is a key looked up in
                        // the database, not an address.
                        if (EmailAddress.Contains(",")) sep = ',';
                        if (EmailAddress.Contains(";")) sep = ';';
                        string[] emailAddrList = EmailAddress.Split(sep);
                        Attachment att = null;

                        foreach (string item in emailAddrList)
                        {
                            // Empty entries, left by doubled or trailing separators, are skipped.
                            if (item != "")
                            {
                                SqlConnection recipientConn = new SqlConnection(ConnInfo.ConnString);
                                string recipientEmail = "";
                                // Each key is tried as a vendor number first. If that query fails,
                                // including the case where no row makes ExecuteScalar return null
                                // and ToString throws, the same key is tried as a user. A failure
                                // there as well ends the whole run in the outer catch.
                                try
                                {
                                    SqlCommand vendCmd = new SqlCommand("SELECT EMail FROM Vend WHERE MyNo = @MyNo", recipientConn);
                                    vendCmd.Parameters.AddWithValue("@MyNo", item);
                                    recipientConn.Open();
                                    recipientEmail = vendCmd.ExecuteScalar().ToString();
                                    recipientConn.Close();
                                }
                                catch
                                {
                                    recipientConn.Close();
                                    SqlCommand userCmd = new SqlCommand("SELECT EMail FROM MyUser WHERE MyUser = @MyUser", recipientConn);
                                    userCmd.Parameters.AddWithValue("@MyUser", item);
                                    recipientConn.Open();
                                    recipientEmail = userCmd.ExecuteScalar().ToString();
                                    recipientConn.Close();
                                }
                                finally
                                {
                                    recipientConn.Close();
                                }

                                // The stored EMail value may itself hold several addresses, which
                                // are split with the same semicolon-over-comma rule.
                                char recipientSep = ',';
                                if (recipientEmail.Contains(",")) recipientSep = ',';
                                if (recipientEmail.Contains(";")) recipientSep = ';';
                                string[] emailAddList = recipientEmail.Split(recipientSep);
                                foreach (string emailAdd in emailAddList)
                                { 
                                    // One message is sent per address, each with a fresh
                                    // Attachment on the same file. Each attachment is disposed
                                    // after sending, which releases the file for the next message
                                    // and for the deletion below.
                                    MailMessage eMail = new MailMessage(ConnInfo.SMTPFromAddress, emailAdd);

                                    eMail.Subject = "Dralanix Automated Report - " + RptCategory + ":" + RptDesc;
                                    // Mono's SmtpClient cannot send attachments on a message without a body.
                                    eMail.Body = "";

                                    att = new Attachment(theFileName);
                                    eMail.Attachments.Add(att);

                                    // A new client is made for each message, with port, SSL and
                                    // credentials taken from ConnInfo.
                                    SmtpClient smtpClient = new SmtpClient(ConnInfo.SMTPServer);
                                    smtpClient.Port = ConnInfo.SMTPPort;
                                    smtpClient.EnableSsl = ConnInfo.SSL;
                                    smtpClient.Credentials = new System.Net.NetworkCredential(ConnInfo.SMTPUserID, ConnInfo.SMTPPassword);
                                    smtpClient.Send(eMail);
                                    att.Dispose();
                                    eMail.Dispose();
                                    smtpClient.Dispose();
                                }
                            }
                        }
                        if (att != null) att.Dispose();

                        // Unless KeepFiles is set, the exported file is deleted once every
                        // recipient has been mailed.
                        if (!ConnInfo.KeepFiles)
                        {
                            FileInfo exportedFile = new FileInfo(theFileName);
                            if (exportedFile.Exists)
                            {
                                exportedFile.Delete();
                            }
                        }
                    }
                }
                finally
                {
                    CrPrintReport.Close();
                    CrPrintReport.Dispose();
                }
            }
            catch (Exception e1)
            {
                // A fresh ConnectionInfo is built here because the one inside the try is out of
                // scope. The log entry names ConnInfo.RptFile, not rptName, followed by the outer
                // and inner exception messages.
                ConnectionInfo ConnInfo = new ConnectionInfo();
                WriteEventToWindowsLog("ValsaLio", ConnInfo.RptFile + " failed. Message: " + e1.Message + " " + (e1.InnerException != null ? e1.InnerException.Message : ""));
            }
        }

        public void WriteEventToWindowsLog(string strMyApp, string strEvent)
        {
            // Registers the source under the Application log on first use, then writes the text as
            // a Warning entry.
            if (!EventLog.SourceExists(strMyApp))
                EventLog.CreateEventSource(strMyApp, "Application");
            EventLog log = new EventLog();
            log.Source = strMyApp;
            log.WriteEntry(strEvent, EventLogEntryType.Warning);
        }
       
        private void SetCurrentValuesForParameterField(ReportDocument reportDocument, ArrayList arrayList, bool blIsLabelReport)
        {
            // Builds a single discrete value from the string form of the list's first element and
            // applies it as the current value of the report parameter named "name". Any further
            // list elements are ignored.
            ParameterValues currentParameterValues = new ParameterValues();
            ParameterDiscreteValue discreteParameterValue = new ParameterDiscreteValue();
            discreteParameterValue.Value = arrayList[0].ToString();
            currentParameterValues.Add(discreteParameterValue);

            ParameterFieldDefinitions crParameterFieldDefinitions;
            ParameterFieldDefinition crParameterFieldDefinition;

            crParameterFieldDefinitions = reportDocument.DataDefinition.ParameterFields;
            crParameterFieldDefinition = crParameterFieldDefinitions["name"];
            crParameterFieldDefinition.ApplyCurrentValues(currentParameterValues);
        }

        private string CrDateToStr(string strDateIn)
        {
            // Parses with the current culture, matching the ToShortDateString form the dates were
            // stored in, and returns year,month,day without padding. Day 7 of month 3 gives
            // year,3,7, ready for Crystal's DateTime(y, m, d, ...) call.
            DateTime theDate = Convert.ToDateTime(strDateIn);

            string strDay = theDate.Day.ToString();
            string strMonth = theDate.Month.ToString();
            string strYear = theDate.Year.ToString();

            return strYear + "," + strMonth + "," + strDay;
        }

    }

}
