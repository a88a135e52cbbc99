// Stand-in for the CrystalDecisions report engine (not the vendor's code): a report holds the
// data table given to SetDataSource and tells the viewer (Viewer.cs) when it changes.
using System;
using System.ComponentModel;
using System.Data;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    /// <summary>Named by the generated report class's ToolboxBitmap attribute only.</summary>
    public class ExportOptions { }

    /// <summary>Argument of ICachedReport.GetCustomizedCacheKey.</summary>
    public class RequestContext { }
}

namespace CrystalDecisions.ReportSource
{
    /// <summary>What a cached report wrapper offers (CachedcrStampaPazienti implements it).</summary>
    public interface ICachedReport
    {
        bool IsCacheable { get; set; }
        bool ShareDBLogonInfo { get; set; }
        TimeSpan CacheTimeOut { get; set; }
        CrystalDecisions.CrystalReports.Engine.ReportDocument CreateReport();
        string GetCustomizedCacheKey(RequestContext request);
    }

    public static class CachedReportConstants
    {
        public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromHours(6);
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>A report: the data rows it prints; the viewer shows them.</summary>
    public class ReportDocument : Component
    {
        /// <summary>The rows given by SetDataSource; null until then.</summary>
        internal DataTable Data { get; private set; }
        internal event EventHandler DataChanged;

        public ReportDefinition ReportDefinition { get; } = new ReportDefinition();

        public void SetDataSource(DataTable dataTable)
        {
            Data = dataTable;
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Base of the report classes generated from an embedded .rpt.</summary>
    public class ReportClass : ReportDocument
    {
        public virtual string ResourceName { get; set; }
        public virtual string FullResourceName { get; set; }
        public virtual bool NewGenerator { get; set; }
    }

    /// <summary>The report's layout: the six sections of the generated report (headers, details, footers).</summary>
    public class ReportDefinition
    {
        public Sections Sections { get; } = new Sections();
    }

    public class Sections
    {
        private readonly Section[] sections = { new Section(), new Section(), new Section(), new Section(), new Section(), new Section() };
        public Section this[int index] => sections[index];
    }

    public class Section { }
}
