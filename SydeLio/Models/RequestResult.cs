/*
 * Holds the reply bytes, timing figures and residual buffer from one request.
 */
namespace SydeLio.Models
{
    public class RequestResult
    {
        public byte []ReceiveBytes { get; set; }
        public long ElapsedTime { get; set; }
        public long ElapsedReadTime { get; set; }
        public byte[] ResidualBuffer { get; set; }
    }
}
