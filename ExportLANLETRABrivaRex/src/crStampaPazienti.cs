/*
 * Binds the embedded Crystal Reports layout crStampaPazienti.rpt to a strongly typed ReportClass,
 * and offers a component that builds that report for report caching. The report class returns
 * fixed resource names that identify the embedded layout, and it exposes six sections by their
 * position in the report definition. CachedcrStampaPazienti implements ICachedReport. It declares
 * the report cacheable with the library's default timeout and no shared database logon. Each time
 * it is asked, it creates a fresh report instance that carries the component's Site.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportSource;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.CrystalReports.ViewerObjectModel;

namespace ExportLANLETRABrivaRex
{
	/// <summary>
	/// Summary description for crStampaPazienti.
	/// </summary>
	public class crStampaPazienti : ReportClass
	{
		/// <summary>
		/// Nothing is set up here; the layout is identified through the resource name properties
		/// below.
		/// </summary>
		public crStampaPazienti()
		{
		}


        /// <summary>
        /// Short name of the embedded .rpt; the setter discards any assigned value, so the name
        /// never changes.
        /// </summary>
        public override string ResourceName
        {

           get
            { return "crStampaPazienti.rpt";}

            set
            { }
        }

         /// <summary>
         /// Fixed at true; assignments are ignored like the other setters in this class.
         /// </summary>
         public override bool NewGenerator
        {
           get
            { return true;}

            set
            { }
        }
        /// <summary>
        /// Namespace-qualified resource name; it must match the namespace and file name the .rpt is
        /// embedded under, or the layout cannot be located.
        /// </summary>
        public override string FullResourceName
        {

           get
            { return "ExportLANLETRABrivaRex.crStampaPazienti.rpt";}

            set
            { }
        }

          /// <summary>
          /// Each section property reads ReportDefinition.Sections by index, so all six depend on
          /// the section order in the .rpt. Reordering or removing sections there changes what
          /// Section1 to Section5 and DetailSection1 return.
          /// </summary>
          [Browsable(false)]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
          public CrystalDecisions.CrystalReports.Engine.Section Section1
          {
            get
              {return ReportDefinition.Sections[0];}
          }

          [Browsable(false)]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
          public CrystalDecisions.CrystalReports.Engine.Section Section2
          {
            get
              {return ReportDefinition.Sections[1];}
          }

          [Browsable(false)]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
          public CrystalDecisions.CrystalReports.Engine.Section Section3
          {
            get
              {return ReportDefinition.Sections[2];}
          }

          [Browsable(false)]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
          public CrystalDecisions.CrystalReports.Engine.Section DetailSection1
          {
            get
              {return ReportDefinition.Sections[3];}
          }

          [Browsable(false)]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
          public CrystalDecisions.CrystalReports.Engine.Section Section4
          {
            get
              {return ReportDefinition.Sections[4];}
          }

          [Browsable(false)]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
          public CrystalDecisions.CrystalReports.Engine.Section Section5
          {
            get
              {return ReportDefinition.Sections[5];}
          }



    }


	/// <summary>
	/// Summary description for CachedcrStampaPazienti.
	/// </summary>
    [ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
	public class CachedcrStampaPazienti : Component , ICachedReport
	{
		public CachedcrStampaPazienti()
		{
		}
        /// <summary>
        /// Always reports the report as cacheable; values set through the setter are dropped.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable
        {
          get
            {return true;}
          set
          {}
        }

         /// <summary>
         /// Always false, so cached instances do not share database logon information; the setter
         /// is a no-op.
         /// </summary>
         [Browsable(false)]
         [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
         public virtual bool ShareDBLogonInfo
         {
          get
            {return false;}
          set
          {}
        }

          /// <summary>
          /// Uses the library's default cache timeout constant; assigned values are discarded.
          /// </summary>
          [Browsable(false)]
          [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
          public virtual TimeSpan CacheTimeOut
          {
          get
            {return CachedReportConstants.DEFAULT_TIMEOUT;}
          set
          {}

        }

          /// <summary>
          /// Builds a new report on every call and hands it this component's Site, so the report
          /// sits in the same container context as the component.
          /// </summary>
          public virtual ReportDocument CreateReport()
        {
           crStampaPazienti rpt=new crStampaPazienti();
           rpt.Site = this.Site;
           return rpt;
        }

        /// <summary>
        /// Returns null in every case; nothing from the request goes into the key.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request)
        {
          string key=null;

          return key;
        }
	}

}
