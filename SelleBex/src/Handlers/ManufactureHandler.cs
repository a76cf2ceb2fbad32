/*
 * Turns CSV data, from a file path or a stream, into Manufacture objects by going through
 * CsvHandler's DataTable and parsing each named column of each row. The eval flag picks between
 * two mappers that fill the same nineteen fields, and the eval one also fills cost_sin_2_6. A
 * missing column, an empty cell or text that is not a number throws, which stops the whole
 * conversion, so no partial array is returned.
 */
using System.Data;
using System.Globalization;
using System.IO;
using SelleBex.Constants;
using SelleBex.Models;

namespace SelleBex.Handlers
{
    /// <summary>
    /// Class for converting data to typeof Manufacture (model data).
    /// </summary>
    public class ManufactureHandler
    {
        private readonly CsvHandler _csvHandler;

        /// <summary>
        /// The CsvHandler, and through it one DataTableHandler, is created once per
        /// ManufactureHandler and reused for every conversion.
        /// </summary>
        public ManufactureHandler()
        {
            _csvHandler = new CsvHandler();
        }

        /// <summary>
        /// Converts csv file to array of Manufacture
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="eval"></param>
        /// <returns></returns>
        public Manufacture[] CsvToManufactureArr(string filePath, bool eval)
        {
            // With eval true the data must also hold a cost_sin_2_6 column; with false that column
            // is ignored even when present, and the field is left unset.
            return eval
                ? DataTableToManufactureArrEval(_csvHandler.CsvToDataTable(filePath))
                : DataTableToManufactureArrClass(_csvHandler.CsvToDataTable(filePath));
        }

        /// <summary>
        /// Only the chosen branch of the conditional runs, so the stream is read through CsvHandler
        /// a single time.
        /// </summary>
        public Manufacture[] CsvToManufactureArr(Stream stream, bool eval)
        {
            return eval
                ? DataTableToManufactureArrEval(_csvHandler.CsvToDataTable(stream))
                : DataTableToManufactureArrClass(_csvHandler.CsvToDataTable(stream));
        }

        /// <summary>
        /// Produces exactly one Manufacture per DataTable row, in row order; a file holding only a
        /// header gives an empty array, while a file with no lines at all already fails in
        /// ArrayToDataTable.
        /// </summary>
        private Manufacture[] DataTableToManufactureArrClass(DataTable table)
        {
            var data = new Manufacture[table.Rows.Count];

            // Cells are looked up by column name, so the column order in the file does not matter
            // and extra columns are ignored. index goes through long.Parse, so "42" works but
            // "42.0" throws FormatException; the float fields also accept exponent forms such as
            // "1.5e3", read as 1500.
            for (var i = 0; i < table.Rows.Count; i++)
            {
                // The string casts require each cell to have been stored as text, as
                // ArrayToDataTable stores it. Parsing uses the invariant culture, so the decimal
                // separator is always a dot.
                data[i] = new Manufacture
                {
                    index = long.Parse((string) table.Rows[i][ManufactureAttributes.Index],
                        CultureInfo.InvariantCulture.NumberFormat),
                    command_price = float.Parse((string) table.Rows[i][ManufactureAttributes.CommandPrice],
                        CultureInfo.InvariantCulture.NumberFormat),
                    start_month = float.Parse((string) table.Rows[i][ManufactureAttributes.StartMonth],
                        CultureInfo.InvariantCulture.NumberFormat),
                    nrow_TAC = float.Parse((string) table.Rows[i][ManufactureAttributes.NrowTac],
                        CultureInfo.InvariantCulture.NumberFormat),
                    sum_TAC = float.Parse((string) table.Rows[i][ManufactureAttributes.SumTac],
                        CultureInfo.InvariantCulture.NumberFormat),
                    material_sum = float.Parse((string) table.Rows[i][ManufactureAttributes.MaterialSum],
                        CultureInfo.InvariantCulture.NumberFormat),
                    material_nrow = float.Parse((string) table.Rows[i][ManufactureAttributes.MaterialNrow],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_count = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderCount],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_mean = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderMean],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_max = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderMax],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_min = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderMin],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_depth = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentDepth],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_count = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentCount],
                        CultureInfo.InvariantCulture.NumberFormat),
                    end_stock_price = float.Parse((string) table.Rows[i][ManufactureAttributes.EndStockPrice],
                        CultureInfo.InvariantCulture.NumberFormat),
                    actual_cost = float.Parse((string) table.Rows[i][ManufactureAttributes.ActualCost],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_same_pieces = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingSamePieces],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_same_command = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingSameCommand],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_all_command = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingAllCommand],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_all_pieces = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingAllPieces],
                        CultureInfo.InvariantCulture.NumberFormat),
                };
            }

            // The array is returned only after every row has parsed; an exception from any row
            // leaves the caller with nothing.
            return data;
        }

        /// <summary>
        /// This mapper repeats the mapping of DataTableToManufactureArrClass and adds cost_sin_2_6,
        /// so any change to the shared columns has to be made in both methods.
        /// </summary>
        private Manufacture[] DataTableToManufactureArrEval(DataTable table)
        {
            var data = new Manufacture[table.Rows.Count];
            for (var i = 0; i < table.Rows.Count; i++)
            {
                // Here the extra column is mandatory: for every row, a table without cost_sin_2_6
                // makes the DataRow lookup throw ArgumentException.
                data[i] = new Manufacture
                {
                    index = long.Parse((string) table.Rows[i][ManufactureAttributes.Index],
                        CultureInfo.InvariantCulture.NumberFormat),
                    command_price = float.Parse((string) table.Rows[i][ManufactureAttributes.CommandPrice],
                        CultureInfo.InvariantCulture.NumberFormat),
                    start_month = float.Parse((string) table.Rows[i][ManufactureAttributes.StartMonth],
                        CultureInfo.InvariantCulture.NumberFormat),
                    nrow_TAC = float.Parse((string) table.Rows[i][ManufactureAttributes.NrowTac],
                        CultureInfo.InvariantCulture.NumberFormat),
                    sum_TAC = float.Parse((string) table.Rows[i][ManufactureAttributes.SumTac],
                        CultureInfo.InvariantCulture.NumberFormat),
                    material_sum = float.Parse((string) table.Rows[i][ManufactureAttributes.MaterialSum],
                        CultureInfo.InvariantCulture.NumberFormat),
                    material_nrow = float.Parse((string) table.Rows[i][ManufactureAttributes.MaterialNrow],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_count = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderCount],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_mean = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderMean],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_max = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderMax],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_pieces_order_min = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentPiecesOrderMin],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_depth = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentDepth],
                        CultureInfo.InvariantCulture.NumberFormat),
                    parent_count = float.Parse((string) table.Rows[i][ManufactureAttributes.ParentCount],
                        CultureInfo.InvariantCulture.NumberFormat),
                    end_stock_price = float.Parse((string) table.Rows[i][ManufactureAttributes.EndStockPrice],
                        CultureInfo.InvariantCulture.NumberFormat),
                    actual_cost = float.Parse((string) table.Rows[i][ManufactureAttributes.ActualCost],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_same_pieces = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingSamePieces],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_same_command = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingSameCommand],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_all_command = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingAllCommand],
                        CultureInfo.InvariantCulture.NumberFormat),
                    ongoing_all_pieces = float.Parse((string) table.Rows[i][ManufactureAttributes.OngoingAllPieces],
                        CultureInfo.InvariantCulture.NumberFormat),
                    cost_sin_2_6 = float.Parse((string) table.Rows[i][ManufactureAttributes.CostSin26],
                        CultureInfo.InvariantCulture.NumberFormat),
                };
            }

            // As in the other mapper, every element is filled, because a row that fails to parse
            // ends the method with an exception rather than leaving a gap.
            return data;
        }
    }
}
