/*
 * Prints a WPF DataGrid by rebuilding it as a FlowDocument table once the user confirms a print
 * dialog. Print sizes the page to the printable area and adds a title paragraph. It creates one
 * star-width table column per visible grid column, in display order. It then calls AddHeaders for
 * the header row and AddItems for the data rows. When the grid's items are grouped, each group
 * gets its own row group, opened by a bold row with the group name and two totals from
 * SummaryConverter.GetSummary. Cell text is read from the underlying DataRow, not from the grid's
 * visual cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Nortetro.FinanceExplorer
{
    class GridPrinter
    {
        /// <summary>
        /// The grid whose columns, grouping and current items are printed; the title and table
        /// fonts are also copied from it.
        /// </summary>
        readonly DataGrid wpfGrid;

        public GridPrinter(DataGrid wpfGrid)
        {
            this.wpfGrid = wpfGrid;
        }

        public void Print()
        {
            // Create a print dialog
            PrintDialog pd = new PrintDialog();

            // Check that the user clicked OK
            if (pd.ShowDialog() != true) return;

            // The page size follows the printable area chosen in the dialog, so the layout fits
            // the selected printer and paper.
            var doc = new FlowDocument();
            {
                doc.PageWidth = pd.PrintableAreaWidth;
                doc.PageHeight = pd.PrintableAreaHeight;
                doc.BringIntoView();
                doc.TextAlignment = TextAlignment.Left;
                doc.ColumnWidth = 500;
            };

            // Header
            Paragraph p = new Paragraph(new Run("Nortetro Finance Explorer"));
            p.TextAlignment = TextAlignment.Center;
            p.FontStyle = wpfGrid.FontStyle;
            p.FontFamily = wpfGrid.FontFamily;
            p.FontSize = 18;

            doc.Blocks.Add(p);

            Table table = new Table();
            table.CellSpacing = 0;
            table.BorderBrush = Brushes.Gray;
            // Only the top and left edges get a table border; each cell draws its own right and
            // bottom edges, so the lines meet in a full grid without doubling.
            table.BorderThickness = new Thickness(1, 1, 0, 0);
            table.FontStyle = wpfGrid.FontStyle;
            table.FontFamily = wpfGrid.FontFamily;
            table.FontSize = 13;

            // Both queries are deferred, so the filter and sort run again each time gridColumns is
            // enumerated: here, in AddHeaders and for every printed row. Hidden columns are left
            // out entirely.
            var visibleColumns = wpfGrid.Columns.Where(c => c.Visibility == Visibility.Visible);
            IOrderedEnumerable<DataGridColumn> gridColumns = visibleColumns.OrderBy(c => c.DisplayIndex);

            // Create the table columns
            foreach (DataGridColumn col in gridColumns)
            {
                var tableColumn = new TableColumn();
                // The grid column's width value becomes a star weight, so printed columns keep the
                // grid's proportions: widths 100 and 300 give one quarter and three quarters of
                // the table width.
                tableColumn.Width = new GridLength(col.Width.Value, GridUnitType.Star);

                table.Columns.Add(tableColumn);
            }

            AddHeaders(table, gridColumns);

            // Groups is null when the view has no grouping, so all items go into one row group.
            if (wpfGrid.Items.Groups == null)
            {
                var tableRowGroup = new TableRowGroup();
                table.RowGroups.Add(tableRowGroup);

                AddItems(table, tableRowGroup, gridColumns, wpfGrid.Items);
            }
            else
            {
                foreach (CollectionViewGroup cvg in wpfGrid.Items.Groups.OfType<CollectionViewGroup>())
                {
                    var tableRowGroup = new TableRowGroup();
                    table.RowGroups.Add(tableRowGroup);

                    var tableRow = new TableRow();
                    tableRowGroup.Rows.Add(tableRow);

                    // The summary row fills five column slots: the group name, the 'sum1' and
                    // 'sum2' totals, and an empty cell spanning two.
                    var tableCell = new TableCell(new Paragraph(new Run(cvg.Name.ToString())));
                    tableCell.Padding = new Thickness(4);
                    tableCell.BorderBrush = Brushes.DarkGray;
                    tableCell.BorderThickness = new Thickness(0, 0, 0, 1);
                    tableCell.FontWeight = FontWeights.Bold;
                    tableRow.Cells.Add(tableCell);

                    // 'sum1' selects the total of the budget column; any other key, such as
                    // 'sum2', totals the Actual column.
                    tableCell = new TableCell(new Paragraph(new Run(SummaryConverter.GetSummary("sum1", cvg))));
                    tableCell.Padding = new Thickness(4);
                    tableCell.BorderBrush = Brushes.DarkGray;
                    tableCell.BorderThickness = new Thickness(0, 0, 0, 1);
                    tableCell.FontWeight = FontWeights.Bold;
                    tableCell.TextAlignment = TextAlignment.Right;
                    tableRow.Cells.Add(tableCell);

                    tableCell = new TableCell(new Paragraph(new Run(SummaryConverter.GetSummary("sum2", cvg))));
                    tableCell.Padding = new Thickness(4);
                    tableCell.BorderBrush = Brushes.DarkGray;
                    tableCell.BorderThickness = new Thickness(0, 0, 0, 1);
                    tableCell.FontWeight = FontWeights.Bold;
                    tableCell.TextAlignment = TextAlignment.Right;
                    tableRow.Cells.Add(tableCell);

                    tableCell = new TableCell(new Paragraph(new Run()));
                    tableCell.ColumnSpan = 2;
                    tableCell.BorderBrush = Brushes.DarkGray;
                    tableCell.BorderThickness = new Thickness(0, 0, 1, 1);
                    tableRow.Cells.Add(tableCell);

                    AddItems(table, tableRowGroup, gridColumns, cvg.Items);
                }
            }

            // Add the table to the document
            doc.Blocks.Add(table);

            // Print the document
            pd.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, "");
        }

        /// <summary>
        /// Builds the single header row from each column's Header text and adds it as the table's
        /// first row group, which is why Print calls it before any data rows are added. Every
        /// column passed in must be a DataGridBoundColumn whose Binding is a Binding; otherwise the
        /// cast or the Path access throws.
        /// </summary>
        private static void AddHeaders(Table table, IOrderedEnumerable<DataGridColumn> gridColumns)
        {
            var tableRowGroup = new TableRowGroup();
            var tableRow = new TableRow();
            var colMemberPaths = new List<string>();

            // Add headers
            foreach (DataGridColumn col in gridColumns)
            {
                var cell = new TableCell(new Paragraph(new Run(col.Header.ToString())));
                tableRow.Cells.Add(cell);

                cell.Padding = new Thickness(4);
                cell.BorderBrush = Brushes.Black;
                cell.FontWeight = FontWeights.Bold;
                cell.Background = Brushes.DarkGray;
                cell.Foreground = Brushes.White;
                cell.BorderThickness = new Thickness(1);

                var binding = ((DataGridBoundColumn)col).Binding as Binding;
                colMemberPaths.Add(binding.Path.Path);
            }

            // Add header row to the RowGroup, and the RowGroup to the Table
            tableRowGroup.Rows.Add(tableRow);
            table.RowGroups.Add(tableRowGroup);
        }

        /// <summary>
        /// Appends one TableRow per item that is a DataRowView and skips items of any other type.
        /// Each cell value comes from the DataRow column named by the grid column's SortMemberPath.
        /// The same column sequence drives the cells, so each row lines up with the header.
        /// </summary>
        private void AddItems(Table table, TableRowGroup tableRowGroup, IOrderedEnumerable<DataGridColumn> gridColumns, IList items)
        {
            // Add Data
            foreach (var row in items)
            {
                var dataRowView = row as DataRowView;

                if (dataRowView != null)
                {
                    // Build a row
                    var tableRow = new TableRow();

                    foreach (DataGridColumn col in gridColumns)
                    {
                        // Get value from each cell in datatable, so generated columns that are bound
                        // can also be printed
                        string memberPath = col.SortMemberPath;
                        object value = dataRowView.Row[memberPath];

                        string cellValue;
                        TextAlignment textAlignment;

                        // Database nulls print as an empty, left-aligned cell and never reach the
                        // typed casts below.
                        if (value == System.DBNull.Value)
                        {
                            cellValue = "";
                            textAlignment = TextAlignment.Left;
                        }
                        else
                        {
                            // The case is chosen by the column's runtime type name.
                            // MLDataGridDateTimeColumn values print as short dates;
                            // MLDataGridCurrencyColumn values go through currency.Format and are
                            // right-aligned. These casts need the value to be a DateTime or a
                            // decimal respectively, and every other column uses ToString.
                            switch (col.DependencyObjectType.Name)
                            {
                                case "MLDataGridDateTimeColumn":
                                    cellValue = ((DateTime)value).ToShortDateString();
                                    textAlignment = TextAlignment.Left;
                                    break;

                                case "MLDataGridCurrencyColumn":
                                    cellValue = currency.Format((decimal)value);
                                    textAlignment = TextAlignment.Right;
                                    break;

                                default:
                                    cellValue = value.ToString();
                                    textAlignment = TextAlignment.Left;
                                    break;
                            }
                        }

                        var tableCell = new TableCell(new Paragraph(new Run(cellValue)));
                        tableCell.Padding = new Thickness(4);
                        tableCell.BorderBrush = Brushes.DarkGray;
                        tableCell.BorderThickness = new Thickness(0, 0, 1, 1);
                        tableCell.TextAlignment = textAlignment;

                        tableRow.Cells.Add(tableCell);
                    }

                    tableRowGroup.Rows.Add(tableRow);
                }
            }
        }
    }
}
