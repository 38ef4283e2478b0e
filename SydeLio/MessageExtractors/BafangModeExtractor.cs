/*
 * Splits one mode block into its Basic, Pedal and Throttle motor sub-frames. The block counts as
 * valid only when all three pass BafangMotorExtractor's checks; its own CRC is not consulted.
 */
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
namespace SydeLio.MessageExtractors
{
    public class BafangModeExtractor : BaseExtractor
    {
        public BafangModeExtractor(byte[] received, int offset = 0) : base(received, offset)
        {
        }

        public override bool IsValid
        {
            get
            {
                return new BafangMotorExtractor(Mode.Basic).IsValid && new BafangMotorExtractor(Mode.Pedal).IsValid && new BafangMotorExtractor(Mode.Throttle).IsValid;
            }
        }
        public bool IsInitialized => Received != null && Received.Length > 0;

        /// <summary>
        /// Slices are taken from Received, not Data, so with the default offset 0 their positions
        /// count from the block's first byte.
        /// </summary>
        public BafangModeModel Mode => new BafangModeModel
        {
            Basic = Received.GetSlice(Frame.BafangMode.Basic),
            Pedal = Received.GetSlice(Frame.BafangMode.Pedal),
            Throttle = Received.GetSlice(Frame.BafangMode.Throttle)
        };


    }
}
