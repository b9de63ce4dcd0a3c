/*
 * Concrete exporter that CreateExporter returns for .docx and .pdf monikers; it adds nothing of
 * its own, so template loading, editing and writing all come from DocumentExporter.
 */
using System.Windows;
using System.Windows.Media.Animation;

using Telerik.Windows.Controls;
using Telerik.Windows.Documents;
using Telerik.Windows.Documents.Flow.FormatProviders;
using Telerik.Windows.Documents.Flow.FormatProviders.Pdf;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;
using Telerik.Windows.Documents.Flow.Model.Shapes;
using Telerik.Windows.Documents.Flow.Model.Styles;
using Telerik.Windows.Documents.Spreadsheet.Model;
using System.Windows.Controls;
using Telerik.Windows.Documents.Flow.FormatProviders.Docx;

namespace VallaNo.Infrastructure.Documents
{
    public class FlowDocumentExporter : DocumentExporter
    {
        /// <summary>
        /// Passing the moniker to the base constructor opens the template and creates the editor
        /// before any insert call.
        /// </summary>
        public FlowDocumentExporter(DocumentResourceMoniker moniker) : base(moniker)
        {
        }
    }
}
