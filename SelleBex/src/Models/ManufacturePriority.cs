namespace SelleBex.Models
{
    /// <summary>
    /// The priority, 0, 1 or 2, given to the manufacture command with this index.
    /// </summary>
    public class ManufacturePriority
    {
        public long Index { get; set; }

        public int Priority { get; set; }
    }
}
