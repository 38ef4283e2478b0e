/*
 * Declares two data holders with the same shape, one for read frames and one for write frames,
 * each carrying an id, a data id and Crc16 bytes.
 */
namespace SydeLio
{
    public class FrameRead
    {
        public byte Id { get; set; }
        public byte DataId { get; set; }
        public byte[] Crc16 { get; set; }
    }

    public class FrameWrite
    {
        public byte Id { get; set; }
        public byte DataId { get; set; }
        public byte[] Crc16 { get; set; }
    }
}
