namespace SydeLio.Models.CANBafang
{
    public interface IBinaryFrameModel
    {
        void FromBinaryFrame(byte[] frame);
        byte[] ToBinaryFrame();
    }
}
