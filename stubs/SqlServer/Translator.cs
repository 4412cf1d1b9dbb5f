// The T-SQL that ValsaLio and its schema use, rewritten for PostgreSQL, and the PostgreSQL objects
// that stand for SQL Server's (ISNULL, bit compared with 1 and 0, OBJECT_ID, dbo.syscolumns).
// Text columns become citext, so that text compares without regard to case as SQL Server's default
// collation does; unquoted names already do.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Setup must run on the database first, since translated statements call its functions and
    /// operator. Translate rewrites each statement with regular expressions after hiding string
    /// literals, so only the listed constructs change and anything else reaches PostgreSQL as
    /// written.
    /// </summary>
    internal static class Translator
    {
        public const string Setup = @"
CREATE EXTENSION IF NOT EXISTS citext;
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
CREATE OR REPLACE FUNCTION tsql_isnull(anyelement, anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION tsql_isnull(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2 <> 0)';
CREATE OR REPLACE FUNCTION tsql_bit_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
DO $$ BEGIN
    CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_bit_eq);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;
CREATE OR REPLACE FUNCTION object_id(text) RETURNS integer LANGUAGE sql STABLE
    AS $$SELECT to_regclass(NULLIF(regexp_replace($1, '^\[?dbo\]?\.|\[|\]', '', 'gi'), ''))::oid::integer$$;
CREATE OR REPLACE VIEW syscolumns AS
    SELECT a.attrelid::integer AS id, a.attname::citext AS name,
        CASE t.typname WHEN 'citext' THEN 231 WHEN 'int4' THEN 56 WHEN 'int2' THEN 52 WHEN 'int8' THEN 127 WHEN 'bool' THEN 104
            WHEN 'timestamp' THEN 61 WHEN 'float8' THEN 62 WHEN 'numeric' THEN 106 ELSE 0 END AS xtype
    FROM pg_attribute a JOIN pg_type t ON t.oid = a.atttypid WHERE a.attnum > 0 AND NOT a.attisdropped;
";

        private const RegexOptions Options = RegexOptions.IgnoreCase;
        private static readonly Regex Literal = new Regex(@"(?:\bN)?'(?:[^']|'')*'", Options);

        public static string Translate(string sql)
        {
            // String literals are set aside as \u0001n\u0002 so that only code is rewritten.
            var literals = new List<string>();
            string code = Literal.Replace(sql, m =>
            {
                literals.Add(m.Value.StartsWith("'") ? m.Value : m.Value.Substring(1));
                return "\u0001" + (literals.Count - 1) + "\u0002";
            });
            code = Regex.Replace(code, @"\u0002(\s*)\+", "\u0002$1||");
            code = Regex.Replace(code, @"\+(\s*\u0001)", "||$1");
            code = Regex.Replace(code, @"\[?\bdbo\]?\.", "", Options);
            code = Regex.Replace(code, @"\[([^\]]+)\]", "$1");
            if (Regex.IsMatch(code, @"\b(CREATE|ALTER)\s+TABLE\b", Options))
            {
                code = Regex.Replace(code, @"\bN?(VARCHAR|CHAR|TEXT)\b(\s*\(\s*(\d+|MAX)\s*\))?", "citext", Options);
                code = Regex.Replace(code, @"\bDATETIME\b", "timestamp", Options);
                code = Regex.Replace(code, @"\bBIT\b", "boolean", Options);
            }
            code = Regex.Replace(code, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", Options);
            code = Regex.Replace(code, @"\bISNULL\s*\(", "tsql_isnull(", Options);
            code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "LOCALTIMESTAMP", Options);
            // CONVERT is translated only for styles 101 and 108 whose argument holds no comma or
            // parenthesis.
            code = Regex.Replace(code, @"\bCONVERT\s*\(\s*N?VARCHAR(?:\s*\(\s*\d+\s*\))?\s*,\s*([^,()]+?)\s*,\s*101\s*\)", "to_char($1, 'MM/DD/YYYY')", Options);
            code = Regex.Replace(code, @"\bCONVERT\s*\(\s*N?VARCHAR(?:\s*\(\s*\d+\s*\))?\s*,\s*([^,()]+?)\s*,\s*108\s*\)", "to_char($1, 'HH24:MI:SS')", Options);
            return Regex.Replace(code, @"\u0001(\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
        }
    }
}
