// Stand-in for Interop.MSUtil, the COM interop of Microsoft Log Parser 2.2, a Windows COM server
// that can't run here. Execute runs this one query form over a W3C extended log (#Fields: names the columns):
//   select TO_DATE(QUANTIZE(TO_LOCALTIME(TO_TIMESTAMP(date, time)), <seconds>)) AS Day, count(*) as Hits
//   from <drive>:\<path> where <field> like '<pattern>' and <field> = <value> group by Day
// The drive stands for the folder named by the environment variable LOGPARSER_ROOT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MSUtil
{
    public interface ILogQuery
    {
        ILogRecordset Execute(string query, object inputContext);
    }

    /// <summary>
    /// Log Parser's recordset interface also has members such as close, getColumnCount and
    /// getColumnName, which this stub omits.
    /// </summary>
    public interface ILogRecordset
    {
        bool atEnd();
        ILogRecord getRecord();
        void moveNext();
    }

    public interface ILogRecord
    {
        object getValue(object index);
    }

    public interface COMW3CInputContext
    {
    }

    public class COMW3CInputContextClassClass : COMW3CInputContext
    {
    }

    public class LogQueryClassClass : ILogQuery
    {
        /// <summary>
        /// The inputContext argument is ignored, so any settings on it have no effect here, whereas
        /// Log Parser applies the input context when it reads the log.
        /// </summary>
        public ILogRecordset Execute(string query, object inputContext)
        {
            Match queryParts = Regex.Match(query, @"QUANTIZE\(.*?,\s*(\d+)\s*\).*\sfrom\s+\w:(\S+)\s+where\s+(.*?)\s+group\s+by\s+Day\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!queryParts.Success)
                throw new ArgumentException("Unsupported query: " + query);

            long nQuantum = long.Parse(queryParts.Groups[1].Value) * TimeSpan.TicksPerSecond;
            string strPath = Environment.GetEnvironmentVariable("LOGPARSER_ROOT") + queryParts.Groups[2].Value.Replace('\\', '/');
            var conditions = Regex.Split(queryParts.Groups[3].Value.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase)
                .Select(c => Regex.Match(c, @"^(\S+)\s*(like|=)\s*'?(.*?)'?$", RegexOptions.IgnoreCase)).ToList();

            string[] fields = new string[0];
            var days = new List<DateTime>();
            foreach (string line in File.ReadLines(strPath))
            {
                if (line.StartsWith("#Fields:"))
                    fields = line.Substring(8).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (line.StartsWith("#") || line.Trim().Length == 0)
                    continue;

                string[] values = line.Split(' ');
                Func<string, string> value = name => values[Array.IndexOf(fields, name)];
                if (conditions.All(c => Matches(value(c.Groups[1].Value), c.Groups[2].Value, c.Groups[3].Value)))
                {
                    DateTime time = DateTime.ParseExact(value("date") + " " + value("time"), "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToLocalTime();
                    days.Add(new DateTime(time.Ticks - time.Ticks % nQuantum).Date);
                }
            }
            return new LogRecordset(days.GroupBy(d => d).Select(g => new LogRecord(g.Key, g.Count())).ToList());
        }

        private static bool Matches(string strValue, string strOperator, string strOperand)
        {
            if (strOperator == "=")
                return strValue == strOperand;
            string strPattern = "^" + Regex.Escape(strOperand).Replace("%", ".*") + "$";
            return Regex.IsMatch(strValue, strPattern, RegexOptions.IgnoreCase);
        }
    }

    class LogRecordset : ILogRecordset
    {
        private readonly List<LogRecord> records;
        private int nPosition;

        public LogRecordset(List<LogRecord> records)
        {
            this.records = records;
        }

        public bool atEnd()
        {
            return nPosition >= records.Count;
        }

        public ILogRecord getRecord()
        {
            return records[nPosition];
        }

        public void moveNext()
        {
            nPosition++;
        }
    }

    class LogRecord : ILogRecord
    {
        private readonly object[] values;

        public LogRecord(params object[] values)
        {
            this.values = values;
        }

        public object getValue(object index)
        {
            // Only an integer column position works in this stub, because a column name fails the
            // cast; Log Parser's getValue also accepts a column name.
            return values[(int)index];
        }
    }
}
