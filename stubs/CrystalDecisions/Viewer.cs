// Stand-in for the CrystalDecisions report viewer (not the vendor's code): it shows the rows of
// the report's data table in a read-only grid, and shows them again whenever the report's data
// is set, also after the report was given to the viewer.
using System;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.CrystalReports.ViewerObjectModel;

namespace CrystalDecisions.CrystalReports.ViewerObjectModel
{
    /// <summary>The page the viewer shows: the report's rows, read-only.</summary>
    public class ReportPage : DataGridView
    {
        public ReportPage()
        {
            Dock = DockStyle.Fill;
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
        }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    public class CrystalReportViewer : UserControl
    {
        private readonly ReportPage page = new ReportPage();
        private ReportDocument report;

        public CrystalReportViewer()
        {
            Controls.Add(page);
        }

        public int ActiveViewIndex { get; set; }

        /// <summary>The report to show (a ReportDocument).</summary>
        public object ReportSource
        {
            get { return report; }
            set
            {
                if (report != null) report.DataChanged -= OnDataChanged;
                report = value as ReportDocument;
                if (report != null) report.DataChanged += OnDataChanged;
                OnDataChanged(this, EventArgs.Empty);
            }
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            page.DataSource = report?.Data;
        }
    }
}
