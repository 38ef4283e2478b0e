namespace SydeLio.Models
{
    /// <summary>
    /// Raw data of a factory test; nothing fills it yet.
    /// </summary>
    public class RawDataModel
    {
    }
}
