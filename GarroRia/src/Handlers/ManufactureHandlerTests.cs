/*
 * Reads the first record from two resource CSV files through
 * ManufactureHandler.CsvToManufactureArr and compares every parsed field with a fixed value. The
 * classification file is read with the flag false and the evaluation file with true. The shared
 * fields expect identical values in both tests, and only the evaluation test also checks
 * cost_sin_2_6.
 */
using SelleBex.Handlers;
using SelleBex.Models;
using Xunit;

namespace GarroRia.Handlers
{
    public class ManufactureHandlerTests
    {
        private readonly ManufactureHandler _manufactureHandler;
        private const string ManufactureClassPath = "Resources/manufactureClass.csv";
        private const string ManufactureEvalPath = "Resources/manufactureEval.csv";

        public ManufactureHandlerTests()
        {
            _manufactureHandler = new ManufactureHandler();
        }

        [Fact]
        public void CsvToManufactureArrClassTest()
        {
            // arr[0] assumes the file yields at least one record; an empty array would throw
            // IndexOutOfRangeException instead of failing an assert.
            Manufacture[] arr = _manufactureHandler.CsvToManufactureArr(ManufactureClassPath, false);
            Manufacture manufacture1 = arr[0];

            // The first record is expected to carry index 0, so indexes start at zero. Fractional
            // expectations such as 5591.52001953125 are compared with exact equality, so they must
            // match the parsed value digit for digit.
            Assert.Equal<long>(0L, manufacture1.index);
            Assert.Equal(5591.52001953125, manufacture1.command_price);
            Assert.Equal(1.0f, manufacture1.start_month);
            Assert.Equal(2.0f, manufacture1.nrow_TAC);
            Assert.Equal(40.0f, manufacture1.sum_TAC);
            Assert.Equal(5.97599983215332, manufacture1.material_sum);
            Assert.Equal(6.0f, manufacture1.material_nrow);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_count);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_mean);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_max);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_min);
            Assert.Equal(1.0f, manufacture1.parent_depth);
            Assert.Equal(1.0f, manufacture1.parent_count);
            Assert.Equal(5591.52001953125, manufacture1.end_stock_price);
            Assert.Equal(0.0f, manufacture1.actual_cost);
            Assert.Equal(0.0f, manufacture1.ongoing_same_pieces);
            Assert.Equal(0.0f, manufacture1.ongoing_same_command);
            Assert.Equal(38.0f, manufacture1.ongoing_all_command);
            Assert.Equal(501.0f, manufacture1.ongoing_all_pieces);
        }

        [Fact]
        public void CsvToManufactureArrEvalTest()
        {
            // The test pairs the true flag with the evaluation file and with the extra
            // cost_sin_2_6 value; the class test never reads that field.
            Manufacture[] arr = _manufactureHandler.CsvToManufactureArr(ManufactureEvalPath, true);
            Manufacture manufacture1 = arr[0];

            Assert.Equal<long>(0L, manufacture1.index);
            Assert.Equal(5591.52001953125, manufacture1.command_price);
            Assert.Equal(1.0f, manufacture1.start_month);
            Assert.Equal(2.0f, manufacture1.nrow_TAC);
            Assert.Equal(40.0f, manufacture1.sum_TAC);
            Assert.Equal(5.97599983215332, manufacture1.material_sum);
            Assert.Equal(6.0f, manufacture1.material_nrow);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_count);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_mean);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_max);
            Assert.Equal(0.0f, manufacture1.parent_pieces_order_min);
            Assert.Equal(1.0f, manufacture1.parent_depth);
            Assert.Equal(1.0f, manufacture1.parent_count);
            Assert.Equal(5591.52001953125, manufacture1.end_stock_price);
            Assert.Equal(0.0f, manufacture1.actual_cost);
            Assert.Equal(0.0f, manufacture1.ongoing_same_pieces);
            Assert.Equal(0.0f, manufacture1.ongoing_same_command);
            Assert.Equal(38.0f, manufacture1.ongoing_all_command);
            Assert.Equal(501.0f, manufacture1.ongoing_all_pieces);
            // This is the one expectation beyond the class test; every assert above it repeats
            // that test's values for the same first record.
            Assert.Equal(194787.359375, manufacture1.cost_sin_2_6);
        }
    }
}
