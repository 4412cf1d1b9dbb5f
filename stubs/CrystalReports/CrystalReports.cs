// Stand-in for the Crystal Reports runtime (CrystalDecisions.CrystalReports.Engine and
// CrystalDecisions.Shared), a Windows-only report renderer that no registry serves. It holds only
// the members ReportGenerationThread uses and renders nothing: Export writes what the service set
// on the report as plain text, and PrintToPrinter writes one line to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    /// <summary>
    /// Imitates the Crystal Reports objects that report generation touches: the option, logon and
    /// definition classes only hold what is set on them, and ReportDocument reads those values back
    /// when Export writes its text file.
    /// </summary>
    public enum ExportFormatType
    {
        NoFormat, CrystalReport, RichText, WordForWindows, Excel, PortableDocFormat,
        ExcelRecord, Text, CharacterSeparatedValues, TabSeperatedText, Xml
    }

    public enum ExportDestinationType { NoDestination, DiskFile }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool IntegratedSecurity { get; set; }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; } = new ConnectionInfo();
    }

    public class ExportFormatOptions { }

    public class CharacterSeparatedValuesFormatOptions : ExportFormatOptions
    {
        public string Delimiter { get; set; }
        public string SeparatorText { get; set; }
    }

    public class DiskFileDestinationOptions
    {
        public string DiskFileName { get; set; }
    }

    public class ExportOptions
    {
        public ExportFormatType ExportFormatType { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public ExportFormatOptions ExportFormatOptions { get; set; }
        public object ExportDestinationOptions { get; set; }

        public static CharacterSeparatedValuesFormatOptions CreateCharacterSeparatedValuesFormatOptions()
        {
            return new CharacterSeparatedValuesFormatOptions();
        }
    }

    public class ParameterDiscreteValue
    {
        public object Value { get; set; }
    }

    public class ParameterValues : List<ParameterDiscreteValue> { }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class Table
    {
        public TableLogOnInfo LogOnInfo { get; private set; }

        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
            LogOnInfo = logOnInfo;
        }
    }

    public class Tables : List<Table> { }

    public class Database
    {
        public Tables Tables { get; } = new Tables();
    }

    public class FormulaFieldDefinition
    {
        public string Text { get; set; } = "";
    }

    public class ParameterFieldDefinition
    {
        public ParameterValues CurrentValues { get; private set; } = new ParameterValues();

        public void ApplyCurrentValues(ParameterValues values)
        {
            CurrentValues = values;
        }
    }

    public class FormulaFieldDefinitions : Dictionary<string, FormulaFieldDefinition> { }

    public class ParameterFieldDefinitions : Dictionary<string, ParameterFieldDefinition> { }

    /// <summary>A blank report design defines the parameter "name" and the formula "subtitle".</summary>
    public class DataDefinition
    {
        public string RecordSelectionFormula { get; set; } = "";
        public FormulaFieldDefinitions FormulaFields { get; } = new FormulaFieldDefinitions { { "subtitle", new FormulaFieldDefinition() } };
        public ParameterFieldDefinitions ParameterFields { get; } = new ParameterFieldDefinitions { { "name", new ParameterFieldDefinition() } };
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; }
    }

    public class ReportDocument : IDisposable
    {
        private string fileName;

        public Database Database { get; } = new Database();
        public DataDefinition DataDefinition { get; } = new DataDefinition();
        public PrintOptions PrintOptions { get; } = new PrintOptions();

        public void Load(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Load report failed: " + filename, filename);
            fileName = filename;
            // A placeholder design holds its saved record selection formula as plain text.
            DataDefinition.RecordSelectionFormula = File.ReadAllText(filename);
        }

        /// <summary>
        /// Ignores all four arguments, whereas the real ReportDocument applies this logon to the
        /// tables of the report.
        /// </summary>
        public void SetDatabaseLogon(string user, string password, string server, string database)
        {
        }

        public void Export(ExportOptions options)
        {
            var csv = options.ExportFormatOptions as CharacterSeparatedValuesFormatOptions;
            var lines = new List<string>
            {
                "Report: " + fileName,
                "Format: " + options.ExportFormatType,
            };
            if (csv != null)
            {
                lines.Add("Separator: " + csv.SeparatorText);
                lines.Add("Delimiter: " + csv.Delimiter);
            }
            lines.Add("Formula: " + DataDefinition.RecordSelectionFormula);
            ParameterValues name = DataDefinition.ParameterFields["name"].CurrentValues;
            lines.Add("name: " + (name.Count > 0 ? name[0].Value : ""));
            lines.Add("subtitle: " + DataDefinition.FormulaFields["subtitle"].Text);
            File.WriteAllLines(((DiskFileDestinationOptions)options.ExportDestinationOptions).DiskFileName, lines);
        }

        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            Console.WriteLine("Printed on \"" + PrintOptions.PrinterName + "\": copies " + nCopies +
                ", collated " + collated + ", pages " + startPageN + "-" + endPageN);
        }

        public void Close()
        {
            fileName = null;
        }

        /// <summary>
        /// Releases nothing, whereas the real ReportDocument frees its report engine resources
        /// here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
