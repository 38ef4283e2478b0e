namespace SydeLio.Models
{
    /// <summary>
    /// A connector choice of the factory test; its tile shows Name and the image at ImageUrl, the report gets NameFull.
    /// </summary>
    public class ConnectorTypeModel
    {
        public string Name { get; set; }
        public string NameFull { get; set; }
        public string ImageUrl { get; set; }

        public override string ToString() => NameFull;
    }
}
