/*
 * Groups an app name, language id, controller name and info heading as settable properties.
 */
using System;

namespace Hub.Core.Models
{
    public class ImportExportExcelModel
    {
        public string App { get; set; }
        public Guid LanguageId { get; set; }
        public string ControllerName { get; set; }
        public string InfoHeading { get; set; }
    }
}
