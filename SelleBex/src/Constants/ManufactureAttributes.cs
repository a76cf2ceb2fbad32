/*
 * Defines string constants holding attribute keys, one per value such as "index", "command_price"
 * or "start_date". The class only declares them and nothing here reads them, so any code that
 * refers to these keys depends on the exact text, which must stay unchanged.
 */
namespace SelleBex.Constants
{
    public static class ManufactureAttributes
    {
        public const string Index = "index";

        public const string CommandPrice = "command_price";

        public const string StartMonth = "start_month";

        /// <summary>
        /// NrowTac and SumTac keep the upper-case "TAC" in their values, so any case-sensitive
        /// match has to use that exact casing.
        /// </summary>
        public const string NrowTac = "nrow_TAC";

        public const string SumTac = "sum_TAC";

        public const string MaterialSum = "material_sum";

        public const string MaterialNrow = "material_nrow";

        public const string ParentPiecesOrderCount = "parent_pieces_order_count";

        public const string ParentPiecesOrderMean = "parent_pieces_order_mean";

        public const string ParentPiecesOrderMax = "parent_pieces_order_max";

        public const string ParentPiecesOrderMin = "parent_pieces_order_min";

        public const string ParentDepth = "parent_depth";

        public const string ParentCount = "parent_count";

        public const string EndStockPrice = "end_stock_price";

        public const string ActualCost = "actual_cost";

        public const string OngoingSamePieces = "ongoing_same_pieces";

        public const string OngoingSameCommand = "ongoing_same_command";

        public const string OngoingAllCommand = "ongoing_all_command";

        public const string OngoingAllPieces = "ongoing_all_pieces";

        /// <summary>
        /// The member name drops the underscores of its value "cost_sin_2_6", so a text search must
        /// use the value, not the name.
        /// </summary>
        public const string CostSin26 = "cost_sin_2_6";

        public const string StartDate = "start_date";
    }
}
