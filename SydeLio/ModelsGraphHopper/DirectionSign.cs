namespace SydeLio.ModelsGraphHopper
{
    /// <summary>
    /// Instruction signs as GraphHopper numbers them (GraphHopperInstruction.Sign).
    /// </summary>
    public enum DirectionSign
    {
        Destination = 4
    }
}
