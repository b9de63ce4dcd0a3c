using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using GuiLabs.Undo;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Events;
using Prism.Unity;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Export;
using VallaNo.Modules.Nimble.Managers;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.ViewModels;
using VallaNo.Services;
using Xunit;

namespace VallaNo.Tests.NimbleModule
{
    public class BomTests
    {
        class NoAnalytics : IAnalytics
        {
            public System.Threading.Tasks.Task TrackPageView(string pageView, string url) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackScreenView(string screenView) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackEvent(string category, string action, string label) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackEvent(string category, string action, string label, long value) => System.Threading.Tasks.Task.CompletedTask;
        }

        [Fact]
        public void BomIsListedAndPricedFromThePriceFile()
        {
            var repo = NimbleRepository.Instance;
            var container = new UnityContainerExtension();
            container.RegisterInstance(typeof(IAnalytics), new NoAnalytics(), ServiceNames.TrackerService);
            container.RegisterInstance(typeof(ILocalizerService), new LocalizerService("en-US"), ServiceNames.LocalizerService);
            var events = new EventAggregator();
            var main = new NimbleViewModel(container, null, events, null, null, null, new ActionManager(), repo, new GlobalSettingService(), null);
            var bom = new BillOfMaterialsViewModel(events, null, repo, main, container.Instance);
            var array = new SystemFactory(repo, null).CreateConfiguration(repo.GetController("HF20"), ConfigBaseSize.S);
            var prices = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            try
            {
                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add("Prices");
                    ws.Cell(1, 1).Value = "PN";
                    ws.Cell(1, 2).Value = "Description (US-USD-7-B-2021-6-30-EN)";
                    ws.Cell(1, 3).Value = "Price";
                    ws.Cell(2, 1).Value = "Q8H41A"; ws.Cell(2, 3).Value = 1000;
                    ws.Cell(3, 1).Value = "Q8H80A"; ws.Cell(3, 3).Value = 10;
                    wb.SaveAs(prices);
                }
                repo.ImportPriceFile(prices);
                main.ShowPricing = true;

                events.GetEvent<RequestBomRefreshEvent>().Publish(array);
                Assert.True(SpinWait.SpinUntil(() => array.BillOfMaterials != null, 10000));
                var lines = array.BillOfMaterials.Materials.ToDictionary(x => x.PartNumber);
                Assert.Equal((1, 1000.0), (lines["Q8H41A"].Quantity, lines["Q8H41A"].Price));
                Assert.Equal((2, 10.0), (lines["Q8H80A"].Quantity, lines["Q8H80A"].Price));
                Assert.Null(lines["Q8G27A"].Price);
                Assert.Contains("HT6Z0A3", lines.Keys);
                Assert.DoesNotContain("ERROR", lines.Keys);
                Assert.Equal(1010, bom.TotalPrice);
                Assert.Equal("USD", repo.PriceSKUs.Currency);
            }
            finally
            {
                repo.ClearPriceFile();
                File.Delete(prices);
            }
        }

        [Fact]
        public void BomDocumentIsWrittenFromTheTemplateAsDocxAndPdf()
        {
            foreach (var ext in new[] { ".docx", ".pdf" })
            {
                var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
                try
                {
                    var document = NimbleDoc.OpenDocumentTemplateResource("BOM_Letter.docx");
                    document.DocumentVariables.Add("Model", "HF20");
                    NimbleDoc.WriteDocument(document, path);
                    if (ext == ".pdf")
                    {
                        Assert.Equal(1, PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
                    }
                    else
                    {
                        using (var package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(path, false))
                        {
                            Assert.Equal("Bill of Materials HF20", package.MainDocumentPart.Document.Body.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>().Select(t => t.Text).Aggregate(string.Concat));
                        }
                    }
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }
    }
}
