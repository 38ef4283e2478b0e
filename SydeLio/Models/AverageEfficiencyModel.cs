namespace SydeLio.Models
{
    /// <summary>
    /// Efficiency of the last distance units of the trip, one entry per unit, oldest first; the
    /// oldest unit drops out when a new one is added to a full list.
    /// </summary>
    public class AverageEfficiencyModel
    {
        private const int SIZE = 10;

        public FixedSizeList<EfficiencyModel> Efficiencies { get; } = new FixedSizeList<EfficiencyModel>(SIZE);

        public void Add(EfficiencyModel efficiency)
        {
            Efficiencies.Add(efficiency);
        }
    }
}
