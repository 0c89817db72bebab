/*
 * A test report of type Install holding a fresh stub Site.
 */
using Ace.Common;

namespace Ace.Model.Stub
{
    public class Report : Model.Report
    {
        public Report()
        {
            Site = new Site();

            this.ReportType = ReportType.Install;
        }
    }
}
