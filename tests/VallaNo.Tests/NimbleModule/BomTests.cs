/*
 * Tests the bill-of-materials path of the Nimble module. The first test builds an array from a SKU
 * picked in the dynamic SKU dialog. The second publishes RequestBomRefreshEvent for a
 * factory-built array and checks the priced BOM against a price workbook imported into the shared
 * repository. The third writes the Letter BOM template as .docx and .pdf and checks its title and
 * page size. NimbleViewModel is built on a Unity container that holds a no-op IAnalytics and an
 * en-US LocalizerService under their ServiceNames keys, with null for several other dependencies.
 * The price test clears the repository's price file in finally so other tests see no prices.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using GuiLabs.Undo;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Events;
using Prism.Services.Dialogs;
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
        /// <summary>
        /// Completes every tracking call at once, so the view model's analytics calls do nothing.
        /// </summary>
        class NoAnalytics : IAnalytics
        {
            public System.Threading.Tasks.Task TrackPageView(string pageView, string url) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackScreenView(string screenView) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackEvent(string category, string action, string label) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackEvent(string category, string action, string label, long value) => System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>Opens the SKU dialog's own view model and confirms the SKU picked from its list.</summary>
        class SkuDialog : IDialogService
        {
            /// <summary>
            /// Sorted SKUs the dialog offered, kept so the test can assert on them after ShowDialog
            /// returns.
            /// </summary>
            public string[] Listed;
            /// <summary>
            /// Only modal use is expected; a non-modal call fails the test.
            /// </summary>
            public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) => throw new NotSupportedException();
            /// <summary>
            /// Runs the real InputDynamicSKUViewModel synchronously: its RequestClose goes straight
            /// to the caller's callback, so confirming hands the result back before ShowDialog
            /// returns.
            /// </summary>
            public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
            {
                var dialog = new InputDynamicSKUViewModel(NimbleRepository.Instance);
                // Subscribing before ConfirmCommand runs is needed, or the close result would
                // reach no one.
                dialog.RequestClose += callback;
                dialog.OnDialogOpened(parameters);
                Listed = dialog.SKUList.OrderBy(x => x).ToArray();
                // Single fails if the list has no CS4000 SKU or more than one.
                dialog.SelectedSKU = Listed.Single(x => x.StartsWith("CS4000"));
                dialog.ConfirmCommand.Execute();
            }
        }

        /// <summary>
        /// Runs each posted callback at once on the posting thread, so continuations finish inside
        /// Execute; only FileNotFoundException is swallowed, and any other exception still
        /// propagates out of Post.
        /// </summary>
        class Inline : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { try { d(state); } catch (FileNotFoundException) { } }
        }

        [Fact]
        public void NewArrayIsBuiltFromTheSkuPickedFromTheValidList()
        {
            var container = new UnityContainerExtension();
            // Both services are registered under named keys from ServiceNames.
            container.RegisterInstance(typeof(IAnalytics), new NoAnalytics(), ServiceNames.TrackerService);
            container.RegisterInstance(typeof(ILocalizerService), new LocalizerService("en-US"), ServiceNames.LocalizerService);
            var dialogs = new SkuDialog();
            // dialogs is passed as the IDialogService, so ShowDynamicSKUDialog opens SkuDialog
            // rather than a window.
            var main = new NimbleViewModel(container, null, new EventAggregator(), null, null, null, new ActionManager(), NimbleRepository.Instance, new GlobalSettingService(), dialogs);
            // Selecting the new array sets the WPF wait cursor, which fails here after the array is added;
            // the dialog's async handler hands that failure to this context.
            var previous = SynchronizationContext.Current;
            // The previous context is restored in finally, so later code on this thread doesn't
            // run posted work inline.
            SynchronizationContext.SetSynchronizationContext(new Inline());
            try { main.ShowDynamicSKUDialog.Execute(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            // The workbook's system SKUs, without its ES3 shelf code.
            Assert.Equal(new[] { "AF40-2OBT-23T", "CS4000-4F-21T-480GB", "HF20-2OBT-21T-480GB", "HF40-2OBT-42T-960GB" }, dialogs.Listed);
            // Exactly one array is added, and its SKU is the one picked in the dialog.
            Assert.Equal("CS4000-4F-21T-480GB", main.StorageArrays.Single().NimbleSKU);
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
            // The BOM view model shares the same EventAggregator and NimbleViewModel, so the
            // refresh event published below reaches it.
            var bom = new BillOfMaterialsViewModel(events, null, repo, main, container.Instance);
            // A small HF20 configuration; its parts include the Q8H41A, Q8H80A, Q8H91A and Q8G27A
            // lines checked below.
            var array = new SystemFactory(repo, null).CreateConfiguration(repo.GetController("HF20"), ConfigBaseSize.S);
            // A random temp name keeps parallel runs from sharing the file.
            var prices = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            try
            {
                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add("Prices");
                    // Only three part numbers get prices; parts missing from the sheet, such as
                    // Q8G27A, come back with a null price.
                    ws.Cell(1, 1).Value = "PN";
                    ws.Cell(1, 2).Value = "Description (US-USD-7-B-2021-6-30-EN)";
                    ws.Cell(1, 3).Value = "Price";
                    ws.Cell(2, 1).Value = "Q8H41A"; ws.Cell(2, 3).Value = 1000;
                    ws.Cell(3, 1).Value = "Q8H80A"; ws.Cell(3, 3).Value = 10;
                    ws.Cell(4, 1).Value = "Q8H91A"; ws.Cell(4, 3).Value = 5;
                    wb.SaveAs(prices);
                }
                // This changes the shared singleton, which is why ClearPriceFile runs in finally.
                repo.ImportPriceFile(prices);
                main.ShowPricing = true;
                // With 3 m cables the SAS cable line is Q8H91A, the part priced at 5 in the sheet.
                array.ControllerShelf.SASCableLength = 3;

                events.GetEvent<RequestBomRefreshEvent>().Publish(array);
                // The BOM is built off this thread; SpinUntil polls for up to 10000 ms and returns
                // false on timeout, which fails the assertion instead of hanging.
                Assert.True(SpinWait.SpinUntil(() => array.BillOfMaterials != null, 10000));
                // ToDictionary throws on a repeated part number, so this also checks that each
                // part is listed once.
                var lines = array.BillOfMaterials.Materials.ToDictionary(x => x.PartNumber);
                Assert.Equal((1, 1000.0), (lines["Q8H41A"].Quantity, lines["Q8H41A"].Price));
                // Each line carries the price of its quantity: two cords at 10, two 3 m cables at 5.
                Assert.Equal((2, 20.0), (lines["Q8H80A"].Quantity, lines["Q8H80A"].Price));
                Assert.Equal((2, 10.0), (lines["Q8H91A"].Quantity, lines["Q8H91A"].Price));
                Assert.Null(lines["Q8G27A"].Price);
                Assert.Contains("HT6Z0A3", lines.Keys);
                Assert.DoesNotContain("ERROR", lines.Keys);
                // 1000 for the controller plus 20 for the cords plus 10 for the cables gives 1030;
                // the unpriced Q8G27A line adds nothing.
                Assert.Equal(1030, bom.TotalPrice);
                Assert.Equal("USD", repo.PriceSKUs.Currency);
            }
            finally
            {
                // Runs even when an assertion fails, so the shared repository is left without
                // prices.
                repo.ClearPriceFile();
                File.Delete(prices);
            }
        }

        [Fact]
        public void BomDocumentIsWrittenFromTheChosenTemplateAsDocxAndPdf()
        {
            // The same template is written once per extension; WriteDocument gets only the path,
            // so the output format follows the extension.
            foreach (var ext in new[] { ".docx", ".pdf" })
            {
                var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
                try
                {
                    // The Letter choice's template (OpenDocumentTemplate shows errors in a WPF box).
                    var document = NimbleDoc.OpenDocumentTemplateResource($"BOM_{VallaNo.Infrastructure.PageSize.Letter}.docx");
                    // The Model variable fills the title that is asserted as "Bill of Materials
                    // HF20".
                    document.DocumentVariables.Add("Model", "HF20");
                    NimbleDoc.WriteDocument(document, path);
                    if (ext == ".pdf")
                    {
                        var pdf = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
                        // 612 by 792 points is 8.5 by 11 inches at 72 points per inch, the Letter
                        // size.
                        Assert.Equal((1, 612.0, 792.0), (pdf.PageCount, pdf.Pages[0].Width.Point, pdf.Pages[0].Height.Point));
                    }
                    else
                    {
                        using (var package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(path, false))
                        {
                            var body = package.MainDocumentPart.Document.Body;
                            // Word can split a paragraph's text across several runs, so every Text
                            // element of the first paragraph is joined before comparing.
                            Assert.Equal("Bill of Materials HF20", body.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>().Select(t => t.Text).Aggregate(string.Concat));
                            var size = body.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.SectionProperties>().GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.PageSize>();
                            // Word page sizes are in twentieths of a point: 12240 / 1440 = 8.5 in
                            // and 15840 / 1440 = 11 in, the same page as the PDF.
                            Assert.Equal((12240u, 15840u), (size.Width.Value, size.Height.Value));
                            // The template's Heading1 style survives into the written file.
                            Assert.Contains(package.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<DocumentFormat.OpenXml.Wordprocessing.Style>(), x => x.StyleId == "Heading1");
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
