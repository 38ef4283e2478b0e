namespace SydeLio.Models
{
    /// <summary>
    /// BLE service and characteristic UUIDs of one device family.
    /// </summary>
    public class BtDescriptors
    {
        public string ServiceUUID { get; set; }
        public string CharacteristicWriteUUID { get; set; }
        public string CharacteristicReadUUID { get; set; }
    }
}
