/*
 * Parses a live vehicle status frame into LiveVehicleStatusModel. The constructor treats the last
 * two bytes as the received checksum and the bytes after the two-byte preamble as Data. Two
 * layouts read the same Data: Extract uses the Frame.V01 items, and ExtractV04 uses the
 * Frame.VehStatusV04 items. The V04 layout adds cadence, torque, heart rate, more temperatures,
 * lights, cruise and a light sensor, and the caller picks the property that matches the frame.
 */
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class LiveVehicleStatusExtractor : BaseExtractor
    {
        public LiveVehicleStatusExtractor(byte[] received, int dataOffset = 2) : base(received, dataOffset)
        {
            CrcReceived = Received.GetSlice(Received.Length - 2, -1);
            // DataLength is fixed at Length - 4 whatever dataOffset is. For example, a 20-byte
            // frame gives 16 data bytes starting at byte 2.
            DataLength = Received.Length - 2 - 2; // Preample - CRC - 2
            Data = Received.GetSlice(DataOffset, DataLength);
        }

        public LiveVehicleStatusModel Extract
        {
            get
            {
                // DisplayTemp goes through ExtractIntFromByte, while the other single-byte fields
                // use ExtractByte. Fields absent from this layout keep the model defaults.
                return new LiveVehicleStatusModel()
                {
                    Speed = ExtractDoubleFromUInt16(Frame.V01.Speed),
                    Voltage = ExtractDoubleFromUInt16(Frame.V01.Voltage),
                    Current = ExtractDoubleFromUInt16(Frame.V01.Current),
                    AssistLevel = ExtractByte(Frame.V01.AssistLevel),
                    OffRoadMode = ExtractByte(Frame.V01.RoadMode),
                    ErrorCode = ExtractByte(Frame.V01.ErrorCode),
                    BatteryPercentage = ExtractByte(Frame.V01.BatteryPercentage),
                    DisplayTemp = ExtractIntFromByte(Frame.V01.DisplayTemp),
                    MotorTemp = ExtractByte(Frame.V01.MotorTemp),
                    Torch = ExtractByte(Frame.V01.Torch),
                    Lock = ExtractByte(Frame.V01.Lock),
                };
            }
        }

        public LiveVehicleStatusModel ExtractV04
        {
            get
            {
                // Temperatures go through ExtractTempByte and LightSensor through
                // ExtractUInt16FromUInt8. Torch is filled from HeadLight and OffRoadMode from
                // ModeType, so both layouts fill the same model fields.
                return new LiveVehicleStatusModel()
                {
                    Speed = ExtractDoubleFromUInt16(Frame.VehStatusV04.Speed),
                    Voltage = ExtractDoubleFromUInt16(Frame.VehStatusV04.Voltage),
                    Current = ExtractDoubleFromUInt16(Frame.VehStatusV04.Current),
                    BatteryPercentage = ExtractByte(Frame.VehStatusV04.BatteryPercentage),
                    PedalCadence = ExtractByte(Frame.VehStatusV04.PedalCadence),
                    HumanTorque = ExtractByte(Frame.VehStatusV04.HumanTorque),
                    HeartRate = ExtractByte(Frame.VehStatusV04.HeartRate),
                    DisplayTemp = ExtractTempByte(Frame.VehStatusV04.DisplayTemp),
                    MotorTemp = ExtractTempByte(Frame.VehStatusV04.MotorTemp),
                    ControllerTemp = ExtractTempByte(Frame.VehStatusV04.ControllerTemp),
                    BatteryTemp = ExtractTempByte(Frame.VehStatusV04.BatteryTemp),
                    ErrorCode = ExtractByte(Frame.VehStatusV04.ErrorCode),
                    Torch = ExtractByte(Frame.VehStatusV04.HeadLight),
                    TailLight = ExtractByte(Frame.VehStatusV04.TailLight),
                    Cruise = ExtractByte(Frame.VehStatusV04.Cruise),
                    Lock = ExtractByte(Frame.VehStatusV04.Lock),
                    AssistLevel = ExtractByte(Frame.VehStatusV04.AssistLevel),
                    OffRoadMode = ExtractByte(Frame.VehStatusV04.ModeType),
                    LightSensor = ExtractUInt16FromUInt8(Frame.VehStatusV04.LightSensor)
                };
            }
        }
    }
}
