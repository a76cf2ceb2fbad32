/*
 * Builds resource folder paths from one private "Resources/" prefix and defines bare CSV file
 * names that carry no folder, so callers must join them with a directory themselves.
 */
namespace SelleBex.Constants
{
    public static class PathConstants
    {
        private const string Resources = "Resources/";

        public const string Datasets = Resources + "Datasets/";

        public const string Classifiers = Resources + "Classifiers/";

        /// <summary>
        /// The value points at "CreatedClassifiers/", not at a folder named after the constant.
        /// </summary>
        public const string Models = Resources + "CreatedClassifiers/";

        public const string StockPrice = "stock_price.csv";

        public const string StockLoad = "stock_load.csv";

        public const string Slozitost = "slozitost.csv";

        public const string Material = "material.csv";

        public const string ManufactureCommand = "manufacture_command.csv";

        public const string ManufactureCommandEx = "manufacture_command_ex.csv";

        public const string TrainDataset = "trainDataset.csv";

        public const string TestDataset = "testDataset.csv";
    }
}
