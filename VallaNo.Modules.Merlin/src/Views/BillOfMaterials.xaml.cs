/*
 * Code-behind for a bill-of-materials grid view that exports the grid to Excel or PDF and copies
 * every row to the clipboard. The constructor registers the view with its view model as the visual
 * access service, so the view model can call CopyActiveVisualToClipboard and
 * Export(GridExportFormats) without holding the control. Every public entry point and menu handler
 * ends in the private Export(object, string) or the static CopyToClipboard, and both act on the
 * gridView element.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using VallaNo.Infrastructure;
using Prism.Logging;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.Infrastructure.Services;
using VallaNo.Modules.Merlin.ViewModels;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace VallaNo.Modules.Merlin.Views
{
    /// <summary>
    /// Interaction logic for BillOfMaterials.xaml
    /// </summary>
    public partial class BillOfMaterials : VallaNo.Infrastructure.ViewBase, IVisualAccessService
    {
        readonly BillOfMaterialsViewModel viewModel;

        public BillOfMaterials()
            : base()
        {
            InitializeComponent();
            // DataContext is read after InitializeComponent so that a context set in XAML is
            // already present. If it is not a BillOfMaterialsViewModel, no service is handed over.
            this.viewModel = base.DataContext as BillOfMaterialsViewModel;
            if (this.viewModel != null)
            {
                this.viewModel.VisualAccessService = this;
            }
        }

        /// <summary>
        /// Does nothing unless parameter is a RadGridView and the user confirms the save dialog.
        /// The extension selects both the dialog filter and the export method.
        /// </summary>
        private void Export(object parameter, string extension = "xlsx")
        {
            var radGrid = parameter as RadGridView;

            if (radGrid != null)
            {
                SaveFileDialog SaveFileDialog = new SaveFileDialog()
                {
                    DefaultExt = extension,
                    Filter = string.Format("Excel files (*.{0})|*.{0}|All files (*.*)|*.*", extension),
                    FilterIndex = 1
                };

                var fileSaveResult = SaveFileDialog.ShowDialog();

                if (fileSaveResult == true)
                {
                    UIServices.SetBusyState();

                    try
                    {
                        using (Stream stream = SaveFileDialog.OpenFile())
                        {
                            var exportOptions = new GridViewDocumentExportOptions()
                            {
                                ExportDefaultStyles = true,
                                ShowColumnHeaders = true,
                                ShowColumnFooters = true,
                                AutoFitColumnsWidth = true
                            };

                            // Only "xlsx" and "pdf" are handled. Any other extension throws
                            // NotSupportedException, which the IOException handler below does not
                            // catch.
                            if (extension == "xlsx")
                            {
                                radGrid.ExportToXlsx(stream, exportOptions);
                            }
                            else if (extension == "pdf")
                            {
                                radGrid.ExportToPdf(stream, exportOptions);
                            }
                            else
                            {
                                throw new NotSupportedException("Invalid file type: " + extension);
                            }

                            if (MessageBox.Show($"Would you like to open {SaveFileDialog.FileName} ?", "Open", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                Process.Start(SaveFileDialog.FileName);
                            }
                        }
                    }
                    catch (IOException e)
                    {
                        MessageBox.Show(e.Message, "VallaNo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        public static void CopyToClipboard(object parameter)
        {
            var radGrid = parameter as RadGridView;

            if (radGrid != null)
            {
                // Copy is run as a routed command on the grid, so the grid's own copy logic
                // decides the clipboard content.
                RoutedUICommand command = RadGridViewCommands.Copy as RoutedUICommand;
                if (command != null)
                {
                    // The selection mode is saved and switched to Multiple so that SelectAll
                    // covers every row. Afterwards the rows are unselected and the mode is
                    // restored, which leaves any earlier user selection cleared.
                    SelectionMode selectionMode = radGrid.SelectionMode;
                    radGrid.SelectionMode = SelectionMode.Multiple;
                    radGrid.SelectAll();
                    command.Execute(null, radGrid);
                    radGrid.UnselectAll();
                    radGrid.SelectionMode = selectionMode;
                }
            }
        }

        private void RadMenuCopy_Click(object sender, RadRoutedEventArgs e)
        {
            CopyToClipboard(gridView);
        }

        private void RadMenuExport_Click(object sender, RadRoutedEventArgs e)
        {
            // A string argument binds to the Export(string) overload, which maps "xlsx" to the
            // private export of gridView.
            Export("xlsx");
        }

        public void CopyActiveVisualToClipboard()
        {
            CopyToClipboard(gridView);
        }

        /// <summary>
        /// Excel maps to xlsx and Pdf maps to pdf. Any other format value returns without
        /// exporting.
        /// </summary>
        public void Export(GridExportFormats format)
        {
            switch (format)
            {
                case GridExportFormats.Excel:
                    this.Export(gridView, "xlsx");
                    break;
                case GridExportFormats.Pdf:
                    this.Export(gridView, "pdf");
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Only "xlsx" and "pdf" start an export. Any other value, including the default, returns
        /// without action.
        /// </summary>
        public void Export(string extension = "docx")
        {
            switch (extension)
            {
                case "xlsx":
                    this.Export(gridView, "xlsx");
                    break;
                case "pdf":
                    this.Export(gridView, "pdf");
                    break;
            }
        }
    }
}
