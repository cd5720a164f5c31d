/*
 * Shows today's counts of successful search, restore and download requests, read from the IIS W3C
 * log through the Log Parser COM objects. GetData builds the day's log file name, runs three
 * near-identical aggregate queries against it and writes each count into its label. It runs on
 * first load, on the refresh button and on the timer tick. On first load the timer interval comes
 * from the StatusRefreshIntervalms app setting, in milliseconds.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

//interop libraries
using MSUtil;

namespace Accesses
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request does the setup; postbacks from the button or timer reach
            // GetData through their own handlers.
            if (!IsPostBack)
            {
                GetData();

                string strInterval = ConfigurationManager.AppSettings["StatusRefreshIntervalms"];
                int nInterval;

                // A missing or empty setting falls back to 10000 ms; a non-numeric value makes
                // Convert.ToInt32 throw.
                if(string.IsNullOrEmpty(strInterval))
                    nInterval = 10000;
                else
                    nInterval = Convert.ToInt32(strInterval);

                tmrUpdateInterval.Interval = nInterval;
                // Integer division gives whole seconds, so 10000 shows "10" and 1500 shows "1".
                lblIntervalLabel.Text   = (nInterval / 1000).ToString();
            }
        }

        protected void btnRefresh_Click(object sender, System.EventArgs e)
        {
            GetData();
        }

        protected void GetData()
        {
            string strLogName = "";

            //create the log file name for the current day
            strLogName = "ex" + string.Format("{0:yyMMdd}", System.DateTime.Now) + ".log";
            this.lblLogName.Text = strLogName;

            ILogRecordset logRS = null;
            ILogRecord logRecord = null;

            ILogQuery LogQ = null;
            COMW3CInputContext LogFileInput = null;

            string strSQL = null;

            // One query object and one W3C input context serve all three queries in turn.
            LogQ = new LogQueryClassClass();
            LogFileInput = new COMW3CInputContextClassClass();

            //
            // Searches for the current day
            //
            strSQL = "select TO_DATE(QUANTIZE(TO_LOCALTIME(TO_TIMESTAMP(date, time)), 86400)) AS Day, ";

            // QUANTIZE to 86400 seconds cuts each local timestamp down to its day, so grouping by
            // Day gives one row per day and Hits counts the matching requests in it.
            strSQL += "	count(*) as Hits ";

            strSQL += " from ";

            // The folder is fixed to the W3SVC1 log directory, joined with the name built above.
            strSQL += " c:\\WINDOWS\\system32\\LogFiles\\W3SVC1\\" + strLogName + " ";

            strSQL += " where ";

            // The stem must contain "search" somewhere and end in ".asp"; only status 200
            // responses are counted.
            strSQL += " cs-uri-stem like '%search%.asp' ";
            strSQL += " and ";
            strSQL += " sc-status = 200 ";

            strSQL += " group by Day ";

            int nCount = 0;

            try
            {
                logRS = LogQ.Execute(strSQL, LogFileInput);

                while (!logRS.atEnd())
                {
                    logRecord = logRS.getRecord();
                    nCount++;
                    // Column 1 is Hits; if the file held several days, the last row read would be
                    // the one shown.
                    this.lblNumSearches.Text = logRecord.getValue(1).ToString();

                    logRS.moveNext();
                }
            }
            catch
            {
                //When this is first called, the log file may
                //not have been created yet and the query aborts.
            }

            // No rows and a query that threw both leave the count at zero, so the label reads "0
            // so far".
            if (nCount == 0)
                this.lblNumSearches.Text = "0 so far";


            //
            // Restores for the current day
            //
            strSQL = "select TO_DATE(QUANTIZE(TO_LOCALTIME(TO_TIMESTAMP(date, time)), 86400)) AS Day, ";

            strSQL += "	count(*) as Hits ";

            strSQL += " from ";

            strSQL += " c:\\WINDOWS\\system32\\LogFiles\\W3SVC1\\" + strLogName + " ";

            strSQL += " where ";

            strSQL += " cs-uri-stem like '%restore%.asp' ";
            strSQL += " and ";
            strSQL += " sc-status = 200 ";

            strSQL += " group by Day ";

            // The counter is reset so the restore result does not inherit the search count.
            nCount = 0;

            try
            {
                logRS = LogQ.Execute(strSQL, LogFileInput);

                while (!logRS.atEnd())
                {
                    logRecord = logRS.getRecord();
                    nCount++;
                    this.lblNumRestores.Text = logRecord.getValue(1).ToString();

                    logRS.moveNext();
                }
            }
            catch
            {
                //When this is first called, the log file may
                //not have been created yet and the query aborts.
            }

            if (nCount == 0)
                this.lblNumRestores.Text = "0 so far";


            //
            // Downloads for the current day
            //
            strSQL = "select TO_DATE(QUANTIZE(TO_LOCALTIME(TO_TIMESTAMP(date, time)), 86400)) AS Day, ";

            strSQL += "	count(*) as Hits ";

            strSQL += " from ";

            strSQL += " c:\\WINDOWS\\system32\\LogFiles\\W3SVC1\\" + strLogName + " ";

            strSQL += " where ";

            // Unlike the other two patterns, this one needs the stem to end exactly in
            // "download.asp".
            strSQL += " cs-uri-stem like '%download.asp' ";
            strSQL += " and ";
            strSQL += " sc-status = 200 ";

            strSQL += " group by Day ";

            nCount = 0;

            try
            {
                logRS = LogQ.Execute(strSQL, LogFileInput);

                while (!logRS.atEnd())
                {
                    logRecord = logRS.getRecord();
                    nCount++;
                    this.lblNumRetrievals.Text = logRecord.getValue(1).ToString();

                    logRS.moveNext();
                }
            }
            catch
            {
                //When this is first called, the log file may
                //not have been created yet and the query aborts.
            }

            if (nCount == 0)
                this.lblNumRetrievals.Text = "0 so far";
        }

        /// <summary>
        /// Each tick runs all three queries again against the current day's file.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            GetData();
        }
    }
}
