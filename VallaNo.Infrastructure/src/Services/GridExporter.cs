/*
 * Exports a Telerik RadGridView to an xlsx or PDF file. Export picks the format; each exporter
 * asks for a path in a save dialog, writes the grid to the opened stream, then offers to open the
 * file with its shell association. Any exception in either path is caught and passed to
 * OnException, which runs the base handling and then shows the message. Column exclusion and the
 * busy indicator apply only to the Excel path.
 */
namespace VallaNo.Infrastructure.Services
{
	using System;
	using System.Diagnostics;
	using System.Windows;
	using Microsoft.Win32;
	using Telerik.Windows.Controls;
	using Telerik.Windows.Controls.GridView;
	using VallaNo.ServiceModel;
	using System.Collections.Generic;

	public class GridExporter : Component
	{
		/// <summary>
		/// The property initializer runs before this body, so the set exists when "Price" is added.
		/// </summary>
		public GridExporter() => ExcludeColumns.Add("Price");
		public HashSet<string> ExcludeColumns { get; set; } = new HashSet<string>();

		public void Export(RadGridView grid, GridExportFormats format)
		{
			switch (format)
			{
				// Formats other than these two do nothing.
				case GridExportFormats.Excel:
					ExportToExcel(grid);
					break;
				case GridExportFormats.AdobePDF:
					ExportToPDF(grid);
					break;
			}
		}

		void ExportToExcel(RadGridView grid)
		{
			try
			{
				var filetype = "xlsx";

				var sfd = new SaveFileDialog
				{
					DefaultExt = filetype,
					Filter = string.Format(FrameworkResources.ExcelFilterFormat, filetype),
					FilterIndex = 1
				};

				// Cancelling the dialog returns without writing anything or changing state.
				if (sfd.ShowDialog() == true)
				{
					UIServices.SetBusyState();

					using (var stream = sfd.OpenFile())
					{
						var options = new GridViewDocumentExportOptions
						{
							ExportDefaultStyles = true,
							ShowColumnHeaders = true,
							ShowColumnFooters = true,
							AutoFitColumnsWidth = true
						};

						// Replacing the set with null or an empty set disables exclusion; each
						// name is looked up in grid.Columns.
						if (ExcludeColumns != null && ExcludeColumns.Count > 0)
						{
							foreach (var item in ExcludeColumns)
								options.ExcludedColumns.Add(grid.Columns[item]);
						}

						grid.ExportToXlsx(stream, options);

						// The prompt appears inside the using block, while the export stream is
						// still open.
						if (MessageBox.Show(FrameworkResources.QueryOpenInExcel, FrameworkResources.Open, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
							Process.Start(sfd.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				OnException(ex);
			}
		}

		void ExportToPDF(RadGridView grid)
		{
			try
			{
				var filetype = "pdf";
				
				var sfd = new SaveFileDialog
				{
					DefaultExt = filetype,
					Filter = FrameworkResources.AdobePDFFilterFormat,
					FilterIndex = 1
				};

				if (sfd.ShowDialog() == true)
				{
					using (var stream = sfd.OpenFile())
					{
						// Unlike the Excel options, default styles are not exported and no columns
						// are excluded.
						var options = new GridViewDocumentExportOptions
						{
							ShowColumnHeaders = true,
							ShowColumnFooters = true,
							AutoFitColumnsWidth = true
						};

						grid.ExportToPdf(stream, options);

						if (MessageBox.Show(FrameworkResources.QueryOpenPDF, FrameworkResources.VallaNo, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
							Process.Start(sfd.FileName);
					}
				}
			}
			catch (Exception ex)
			{
				OnException(ex);
			}
		}

		protected override void OnException(Exception ex)
		{
			base.OnException(ex);
			MessageBox.Show(ex.Message, FrameworkResources.VallaNo, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
	}
}
