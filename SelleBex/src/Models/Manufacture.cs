namespace SelleBex.Models
{
    /// <summary>
    /// One manufacture command as the classifiers see it: the index, the 18 features and the
    /// cost_sin_2_6 label. Field names are the column names of ManufactureAttributes.
    /// </summary>
    public class Manufacture
    {
        public long index;

        public float command_price;

        public float start_month;

        public float nrow_TAC;

        public float sum_TAC;

        public float material_sum;

        public float material_nrow;

        public float parent_pieces_order_count;

        public float parent_pieces_order_mean;

        public float parent_pieces_order_max;

        public float parent_pieces_order_min;

        public float parent_depth;

        public float parent_count;

        public float end_stock_price;

        public float actual_cost;

        public float ongoing_same_pieces;

        public float ongoing_same_command;

        public float ongoing_all_command;

        public float ongoing_all_pieces;

        /// <summary>
        /// The label the regression models learn; left at zero for classification input.
        /// </summary>
        public float cost_sin_2_6;
    }
}
