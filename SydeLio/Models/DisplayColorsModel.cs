/*
 * Holds four display colours, main and light for road and off-road, and converts them to and from
 * a 12-byte frame of RGB triples in the order RoadMain, RoadLight, OffRoadMain, OffRoadLight.
 */
using Xamarin.Forms;

namespace SydeLio.Models
{
    public partial class DisplayColorsModel : CANBafang.IBinaryFrameModel
    {
        public string DB_KEY => "DisplayColors";

        public Color RoadMain { get; set; }
        public Color RoadLight { get; set; }
        public Color OffRoadMain { get; set; }
        public Color OffRoadLight { get; set; }

        /// <summary>
        /// Each argument is parsed by Color.FromHex.
        /// </summary>
        public DisplayColorsModel(string roadMainColor, string roadLightColor, string offroadMainColor, string offroadLightColor)
        {
            this.RoadMain = Color.FromHex(roadMainColor);
            this.RoadLight = Color.FromHex(roadLightColor);
            this.OffRoadMain = Color.FromHex(offroadMainColor);
            this.OffRoadLight = Color.FromHex(offroadLightColor);
        }

        public DisplayColorsModel() { }

        /// <summary>
        /// Reads indexes 0 to 11, so the frame needs at least 12 bytes; alpha is not carried, and
        /// Color.FromRgb makes each colour opaque.
        /// </summary>
        public void FromBinaryFrame(byte[] frame)
        {
            this.RoadMain = Color.FromRgb(frame[0], frame[1], frame[2]);
            this.RoadLight = Color.FromRgb(frame[3], frame[4], frame[5]);
            this.OffRoadMain = Color.FromRgb(frame[6], frame[7], frame[8]);
            this.OffRoadLight = Color.FromRgb(frame[9], frame[10], frame[11]);
        }

        public byte[] ToBinaryFrame()
        {
            var frame = new byte[12];
            // Color components run from 0 to 1; scaling by 255 and casting truncates, e.g. 0.5
            // gives 127.
            frame[0] = (byte)(this.RoadMain.R * 255);
            frame[1] = (byte)(this.RoadMain.G * 255);
            frame[2] = (byte)(this.RoadMain.B * 255);
            frame[3] = (byte)(this.RoadLight.R * 255);
            frame[4] = (byte)(this.RoadLight.G * 255);
            frame[5] = (byte)(this.RoadLight.B * 255);
            frame[6] = (byte)(this.OffRoadMain.R * 255);
            frame[7] = (byte)(this.OffRoadMain.G * 255);
            frame[8] = (byte)(this.OffRoadMain.B * 255);
            frame[9] = (byte)(this.OffRoadLight.R * 255);
            frame[10] = (byte)(this.OffRoadLight.G * 255);
            frame[11] = (byte)(this.OffRoadLight.B * 255);
            return frame;
        }
    }
}
