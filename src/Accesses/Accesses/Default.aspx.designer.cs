namespace Accesses
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.WebControls.Label lblLogName;

        protected global::System.Web.UI.WebControls.ImageButton cmdRefresh;

        protected global::System.Web.UI.WebControls.Label lblIntervalLabel;

        protected global::System.Web.UI.UpdatePanel updStatusPanel;

        protected global::System.Web.UI.Timer tmrUpdateInterval;

        protected global::System.Web.UI.WebControls.Label lblNumSearches;

        protected global::System.Web.UI.WebControls.Label lblNumRestores;

        protected global::System.Web.UI.WebControls.Label lblNumRetrievals;
    }
}
