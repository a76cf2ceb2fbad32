namespace SelleBex.Models
{
    /// <summary>
    /// The row a regression model gives for one Manufacture: its predicted cost_sin_2_6.
    /// </summary>
    public class ManufacturePrediction
    {
        public float Score;
    }
}
