namespace SydeLio.Models
{
    /// <summary>
    /// A connector choice of the factory test; the list shows NameFull.
    /// </summary>
    public class ConnectorTypeModel
    {
        public string NameFull { get; set; }

        public override string ToString() => NameFull;
    }
}
