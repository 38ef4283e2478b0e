using System;
using SydeLio.MessageExtractors;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Frames;
using SydeLio.Utils.Texts;

namespace SydeLio.Models
{
    /// <summary>
    /// Live torque sensor reading (Frame.BafangTorqueLive, 16-bit values big-endian). The pedal
    /// signal times are in ms; torque is turned into kg with the torque settings last read from
    /// the motor, or the default ones.
    /// </summary>
    public class BafangMotorTorqueLiveModel
    {
        /// <summary>
        /// Pedal signal pulses per crank turn.
        /// </summary>
        private const int PULSES_PER_REVOLUTION = 24;
        private const double CRANK_LENGTH_M = 0.17;
        private const double G = 9.81;

        public ushort SpeedSignalACC { get; set; }
        /// <summary>
        /// SpeedSignalACC of the reading before this one.
        /// </summary>
        public ushort SpeedSignalAccOld { get; set; }
        public byte SpeedSignalLevel { get; set; }
        public ushort LevelHighTime { get; set; }
        public ushort LevelLowTime { get; set; }
        public ushort TorqueVoltagemV { get; set; }

        /// <summary>
        /// 0 while the pedals stand (no full signal period).
        /// </summary>
        public int PedalCadenceRpm
            => LevelHighTime == 0 || LevelLowTime == 0 ? 0 : (int)Math.Round(60000.0 / ((LevelHighTime + LevelLowTime) * PULSES_PER_REVOLUTION));

        public double TorqueKg { get; set; }

        /// <summary>
        /// Watts put in by the rider: crank torque times crank speed.
        /// </summary>
        public double HumanPower => TorqueKg * G * CRANK_LENGTH_M * PedalCadenceRpm * 2 * Math.PI / 60;

        public BafangMotorTorqueLiveModel(byte[] data)
        {
            var extractor = new BaseExtractor(0, data, 0) { IsLittleIndian = true };
            if (extractor.Data.Length >= Frame.BafangTorqueLive.TorqueVoltage.Offset + Frame.BafangTorqueLive.TorqueVoltage.LengthBytes)
            {
                SpeedSignalACC = extractor.ExtractUInt16(Frame.BafangTorqueLive.SpeedSinalACC);
                SpeedSignalLevel = extractor.ExtractByte(Frame.BafangTorqueLive.SpeedSignalLevel);
                LevelHighTime = extractor.ExtractUInt16(Frame.BafangTorqueLive.LevelHighTime);
                LevelLowTime = extractor.ExtractUInt16(Frame.BafangTorqueLive.LevelLowTime);
                TorqueVoltagemV = extractor.ExtractUInt16(Frame.BafangTorqueLive.TorqueVoltage);
            }

            var settings = new BafangMotorExtractor(DBCache.Get(DBKey.BAFANG_TORQUE));
            TorqueKg = (settings.IsValid ? settings.TorqueSettings : BafangDefinitions.BafangMotorTorqueSettingsModelDefault).GetTorqueKg(TorqueVoltagemV);
        }
    }
}
