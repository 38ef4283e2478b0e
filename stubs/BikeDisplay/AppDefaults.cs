// device stand-in for the e-bike display: its factory contents, taken from the app's own defaults and laid
// out with the app's own frame definitions and encoders, and the names the app's build accepts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Models.CANBafang;
using SydeLio.Utils;
using SydeLio.Utils.AsiRegisters;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Frames;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;

namespace BikeDisplay
{
    public static class AppDefaults
    {
        public static string DisplayName => BtDeviceNames.SydeLioV2;
        public static string UpdaterName => BtDeviceNames.DispUpdV2;

        public static DisplaySimulator CreateDisplay(byte[] mac, ushort firmwareVersion)
        {
            return new DisplaySimulator(mac, firmwareVersion, Registers())
            {
                Bafang = new BafangUartController(BafangBlocks()),
                Asi = new AsiModbusController(AsiRegisters()),
                Egg = new EggProtocolController(EggProtocolDefinitions.RoadDefault.GetBytes()),
                CanBafang = new CanBafangController(Encoded(64, () => new CANBafangSettings6011().ToBinaryFrame())),
            };
        }

        public static Dictionary<byte, byte[]> Registers()
        {
            // the display's copies hold the same corrected basic block as the controller, as a whole write frame
            var basic = Extension.ConcatArrays(Request.bafangMotorBasicWriteExample1.Take(3).ToArray(), BafangBasic(), new byte[1]);
            basic[basic.Length - 1] = BafangMotorExtractor.GetCalculatedCRC(basic);
            var bafangMode = Extension.ConcatArrays(basic, Request.bafangMotorPedalWriteExample1, Request.bafangMotorThrottleWriteExample1);
            var registers = new Dictionary<byte, byte[]>
            {
                { 0x29, Encoded(30, DisplaySettings) },
                { 0x0B, Encoded(50, DisplayStats) },
                { 0x09, Encoded(26, () => new KuntengSettingsSmartViewModel(KuntengDefinitions.RoadDefault, KuntengDefinitions.OffRoadDefault).getWriteFrame()) },
                { 0x08, Encoded(18, () => new LishuiSettingsViewModel(LishuiDefinitions.RoadSettingsDefault, LishuiDefinitions.RoadLiveDefault,
                    LishuiDefinitions.OffRoadSettingsDefault, LishuiDefinitions.OffRoadLiveDefault).getWriteFrame()) },
                { 0x1A, Encoded(11, () => AsiSettings(AsiDefinitions.RoadDefault)) },
                { 0x1B, Encoded(11, () => AsiSettings(AsiDefinitions.OffRoadDefault)) },
                { 0x35, Encoded(64, () => AsiLunaSettings(AsiDefinitions.LunaRoadDefault)) },
                { 0x36, Encoded(64, () => AsiLunaSettings(AsiDefinitions.LunaOffRoadDefault)) },
                { 0x38, Encoded(20, () => AssistLevelsMap(Defs.AssistLevelsMapViewModelRoad)) },
                { 0x39, Encoded(20, () => AssistLevelsMap(Defs.AssistLevelsMapViewModelOffRoad)) },
                { 0x34, Encoded(2, () => FrameHelper.GetAsiShortValue(AsiDefinitions.PasswordDefault.ToString())) },
                { 0x42, EggProtocolDefinitions.RoadDefault.GetBytes() },
                { 0x43, EggProtocolDefinitions.OffRoadDefault.GetBytes() },
                // Bafang display modes: road and off-road (0x11) and EPAC (0x27), each the basic, pedal and throttle write frames.
                { 0x11, Encoded(106, () => Extension.ConcatArrays(bafangMode, bafangMode)) },
                { 0x27, Encoded(53, () => bafangMode) },
                { 0x44, Encoded(40, () => new CANBafangBasicSettingsModel().ToBinaryFrame()) },
                { 0x46, Encoded(80, () => new CANBafangUnknownFramesModel().ToBinaryFrame()) },
                { 0x47, Encoded(20, () => new Li2LiveModel().ToBinaryFrame()) },
                { 0x1C, Encoded(15, () => new DisplayPersistentSettingsModel().ToBinaryFrame()) },
                { 0x50, Encoded(1, () => new DataSourcesModel().ToBinaryFrame()) },
                { 0x52, Encoded(5, () => new PasswordLockModel().ToBinaryFrame()) },
                // Module status: the model's flag byte first (byte 2 of the reply, where FromBinaryFrame reads it), padded to the 4 bytes the read expects
                { 0x53, Encoded(4, () => new FactoryModuleFunctionsModel { FlashStatus = true, ExFlashStatus = true }.ToBinaryFrame().Concat(new byte[3]).ToArray()) },
            };
            return registers;
        }

        /// <summary>Defs.DisplaySettingsDefault placed field by field where Frame.DisplaySettingsId29 (and its extractor) has it.</summary>
        static byte[] DisplaySettings()
        {
            var s = Defs.DisplaySettingsDefault;
            var data = new byte[30];
            Put(data, Frame.DisplaySettingsId29.Immobilizer, s.Immobilizer);
            Put(data, Frame.DisplaySettingsId29.RoadRestrictV5, s.RoadRestrict);
            Put(data, Frame.DisplaySettingsId29.PreferredUnits, s.PreferredUnits);
            Put(data, Frame.DisplaySettingsId29.StartupKeepLightOn, s.StartupKeepLightOn);
            Put(data, Frame.DisplaySettingsId29.BafangSwitchModeType, s.BafangSwitchModeType);
            Put(data, Frame.DisplaySettingsId29.ResetTrip, s.ResetTrip);
            Put(data, Frame.DisplaySettingsId29.StartupWithRoadMode, s.StartupWithRoadMode);
            Put(data, Frame.DisplaySettingsId29.ModeBtnPressFunction, s.ModeBtnPressFunction);
            Put(data, Frame.DisplaySettingsId29.ShutdownTime, s.PowerOff);
            Put(data, Frame.DisplaySettingsId29.BatteryUsed, s.BatteryUsed);
            Put(data, Frame.DisplaySettingsId29.ModeLabels, s.ModeLabels);
            Put(data, Frame.DisplaySettingsId29.AssistLevelType, s.AssistLevels);
            Put(data, Frame.DisplaySettingsId29.SecondaryUnit, s.SecondaryUnit);
            Put(data, Frame.DisplaySettingsId29.DisplayMainScreenLayout, s.DisplayMainScreenLayout);
            Put(data, Frame.DisplaySettingsId29.WheelCircumference, s.WheelCircumference);
            Put(data, Frame.DisplaySettingsId29.MaxSpeedRoadMode, s.MaxSpeedRoadMode);
            Put(data, Frame.DisplaySettingsId29.MaxSpeedOffroadMode, s.MaxSpeedOffRoadMode);
            Put(data, Frame.DisplaySettingsId29.ProtocolType, s.ProtocolType);
            Put(data, Frame.DisplaySettingsId29.Battery1VoltageLevelLow, s.LowLevelBattery1);
            Put(data, Frame.DisplaySettingsId29.Battery1VoltageLevelHigh, s.HighLevelBattery1);
            Put(data, Frame.DisplaySettingsId29.Battery1NominalCapacity, s.CapacityBattery1);
            Put(data, Frame.DisplaySettingsId29.Battery2VoltageLevelLow, s.LowLevelBattery2);
            Put(data, Frame.DisplaySettingsId29.Battery2VoltageLevelHigh, s.HighLevelBattery2);
            Put(data, Frame.DisplaySettingsId29.Battery2NominalCapacity, s.CapacityBattery2);
            Put(data, Frame.DisplaySettingsId29.Battery3VoltageLevelLow, s.LowLevelBattery3);
            Put(data, Frame.DisplaySettingsId29.Battery3VoltageLevelHigh, s.HighLevelBattery3);
            Put(data, Frame.DisplaySettingsId29.Battery3NominalCapacity, s.CapacityBattery3);
            return data;
        }

        /// <summary>Defs.DisplayStatsDefault at the places of Frame.DisplayStatsId0BV02.</summary>
        static byte[] DisplayStats()
        {
            var s = Defs.DisplayStatsDefault;
            var data = new byte[50];
            Put(data, Frame.DisplayStatsId0BV02.ODOEnergy, s.ODOEnergy);
            Put(data, Frame.DisplayStatsId0BV02.ODOCapacity, s.ODOCapacity);
            Put(data, Frame.DisplayStatsId0BV02.ODOTime, s.ODOTime);
            Put(data, Frame.DisplayStatsId0BV02.ODODistance, s.ODODistance);
            Put(data, Frame.DisplayStatsId0BV02.TripEnergy, s.TripEnergy);
            Put(data, Frame.DisplayStatsId0BV02.TripCapacity, s.TripCapacity);
            Put(data, Frame.DisplayStatsId0BV02.TripTime, s.TripTime);
            Put(data, Frame.DisplayStatsId0BV02.TripDistance, s.TripDistance);
            Put(data, Frame.DisplayStatsId0BV02.TripMaxSpeed, s.TripMaxSpeed);
            Put(data, Frame.DisplayStatsId0BV02.Battery0Energy, s.Battery0Energy);
            Put(data, Frame.DisplayStatsId0BV02.Battery0Capacity, s.Battery0Capacity);
            Put(data, Frame.DisplayStatsId0BV02.Battery0Distance, s.Battery0Distance);
            Put(data, Frame.DisplayStatsId0BV02.Battery0Cycles, s.Battery0Cycles);
            Put(data, Frame.DisplayStatsId0BV02.Battery0LowFilterRseries, s.Battery0LowFilterRseries);
            Put(data, Frame.DisplayStatsId0BV02.Battery1Energy, s.Battery1Energy);
            Put(data, Frame.DisplayStatsId0BV02.Battery1Capacity, s.Battery1Capacity);
            Put(data, Frame.DisplayStatsId0BV02.Battery1Distance, s.Battery1Distance);
            Put(data, Frame.DisplayStatsId0BV02.Battery1Cycles, s.Battery1Cycles);
            Put(data, Frame.DisplayStatsId0BV02.Battery1LowFilterRseries, s.Battery1LowFilterRseries);
            Put(data, Frame.DisplayStatsId0BV02.Battery2Energy, s.Battery2Energy);
            Put(data, Frame.DisplayStatsId0BV02.Battery2Capacity, s.Battery2Capacity);
            Put(data, Frame.DisplayStatsId0BV02.Battery2Distance, s.Battery2Distance);
            Put(data, Frame.DisplayStatsId0BV02.Battery2Cycles, s.Battery2Cycles);
            Put(data, Frame.DisplayStatsId0BV02.Battery2LowFilterRseries, s.Battery2LowFilterRseries);
            Put(data, Frame.DisplayStatsId0BV02.OdoDistanceOffset, s.OdoDistanceOffset);
            return data;
        }

        /// <summary>As AsiSettingsViewModel.getDataFrame lays out a mode (that view model is internal to the app).</summary>
        static byte[] AsiSettings(AsiSettingsModeViewModel mode)
        {
            var data = new byte[11];
            data.PutBytes(BitConverter.GetBytes(ushort.Parse(mode.ThrottleMaxPower)), Frame.AsiSettings.ThrottleMaxPower.Offset);
            data.PutBytes(BitConverter.GetBytes(ushort.Parse(mode.PasMaxPower)), Frame.AsiSettings.PasMaxPower.Offset);
            data.PutBytes(BitConverter.GetBytes(ushort.Parse(mode.MotorCurrent)), Frame.AsiSettings.MotorCurrent.Offset);
            data[Frame.AsiSettings.RegenRatio.Offset] = byte.Parse(mode.RegenRatio);
            data[Frame.AsiSettings.ThrottleMaxSpeed.Offset] = byte.Parse(mode.ThrottleMaxSpeed);
            data[Frame.AsiSettings.PasMaxSpeed.Offset] = byte.Parse(mode.PasMaxSpeed);
            data[Frame.AsiSettings.BatteryCurrentLimit.Offset] = byte.Parse(mode.BatteryCurrentLimit);
            data[Frame.AsiSettings.FieldWeakening.Offset] = byte.Parse(mode.FieldWeakening);
            return data;
        }

        /// <summary>As AsiLunaSettingsViewModel.getDataFrame: parameter count, (address, value) triples, reserved bytes.</summary>
        static byte[] AsiLunaSettings(AsiLunaSettingsModeViewModel mode)
        {
            var data = new byte[] { Frame.AsiLunaSettingsGeneric.ParametersNumber.ValueByte }
                .AddAsiParameterBytes(mode.MaxRegenBrakingTorque, Frame.AsiLunaSettingsGeneric.MaxRegenBrakingTorque)
                .AddAsiParameterBytes(mode.MaximumFieldWeakening, Frame.AsiLunaSettingsGeneric.MaximumFieldWeakening)
                .AddAsiParameterBytes(mode.TrottleDeadbandThreshold, Frame.AsiLunaSettingsGeneric.TrottleDeadbandThreshold)
                .AddAsiParameterBytes(mode.PositiveMotoringTorque, Frame.AsiLunaSettingsGeneric.PositiveMotoringTorque)
                .AddAsiParameterBytes(mode.EngineBrakingTorque, Frame.AsiLunaSettingsGeneric.EngineBrakingTorque);
            return Extension.ConcatArrays(data, new byte[Frame.AsiLunaSettingsGeneric.Reserved.LengthBytes]);
        }

        /// <summary>As AssistLevelsMapViewModel.getDataFrame: the currents of the levels, then their speeds.</summary>
        static byte[] AssistLevelsMap(AssistLevelsMapModeViewModel mode) =>
            mode.Levels.Select(l => byte.Parse(l.Current)).Concat(mode.Levels.Select(l => byte.Parse(l.Speed))).ToArray();

        /// <summary>
        /// The example basic block's data. Its low-battery protection (40 V) is outside the window the app allows for the
        /// version's voltage, so the block holds the middle of that window instead.
        /// </summary>
        static byte[] BafangBasic()
        {
            var protection = BafangDefinitions.BafangVoltageProtectionDefinitions[BafangDefinitions.MotorVersionDefault.Voltage];
            var basic = WriteFrameData(Request.bafangMotorBasicWriteExample1);
            basic[0] = (byte)((protection.ProtectionIntervalLowV + protection.ProtectionIntervalHighV) / 2);
            return basic;
        }

        /// <summary>Bafang UART blocks of the controller: the corrected basic block, the app's example settings frames, torque and version defaults.</summary>
        static Dictionary<byte, byte[]> BafangBlocks()
        {
            var version = BafangDefinitions.MotorVersionDefault;
            var versionText = version.Manufacturer.PadRight(4).Substring(0, 4) + version.Model.PadRight(4).Substring(0, 4)
                + version.HwVersion.Replace(".", "").PadRight(2).Substring(0, 2) + version.FwVersion.Replace(".", "").PadRight(4).Substring(0, 4);
            return new Dictionary<byte, byte[]>
            {
                { 0x51, Encoding.ASCII.GetBytes(versionText).Concat(new[] { version.Voltage, version.MaxCurrent }).ToArray() },
                { 0x52, BafangBasic() },
                { 0x53, WriteFrameData(Request.bafangMotorPedalWriteExample1) },
                { 0x54, WriteFrameData(Request.bafangMotorThrottleWriteExample1) },
                { 0x55, BafangDefinitions.BanfagTorqueBytes },
                { 0x56, BafangDefinitions.BanfagTorqueLiveBytes },
                // Speed, pedal cadence and torque maximum: the app has no defaults for them; a motor at rest.
                { BafangUartController.SpeedId, new byte[2] },
                { 0x21, new byte[9] },
                { 0x22, new byte[9] },
            };
        }

        /// <summary>The data of a "16 id len data sum" write frame.</summary>
        static byte[] WriteFrameData(byte[] frame) => frame.Skip(3).Take(frame[2]).ToArray();

        /// <summary>
        /// ASI controller registers the app reads (AsiRegister): rated values of a 48 V hub motor, the app's default
        /// password, firmware version 2.00.
        /// </summary>
        static Dictionary<ushort, ushort> AsiRegisters() => new Dictionary<ushort, ushort>
        {
            { AsiRegister.MaxCurrent, 30 },
            { AsiRegister.MaxVoltage, 60 },
            { AsiRegister.RatedSystemVoltage, 48 },
            { AsiRegister.MotorRatedRpm, 4000 },
            { AsiRegister.FwVersion, 200 },
            { AsiRegister.PasswordFlash, (ushort)AsiDefinitions.PasswordDefault },
            { AsiRegister.PasswordRuntime, (ushort)AsiDefinitions.PasswordDefault },
        };

        /// <summary>A raw value at the field's place: whole bytes little-endian, narrower fields into their bits.</summary>
        static void Put(byte[] data, FrameItem item, int raw)
        {
            if (item.LengthBits >= 8)
            {
                for (int i = 0; i < item.LengthBytes; i++)
                    data[item.Offset + i] = (byte)(raw >> (8 * i));
            }
            else
                data[item.Offset] |= (byte)((raw & item.MaskNew) << item.Shift);
        }

        /// <summary>The app's encoding of a register; zeros of the register's length when the app's code gives none.</summary>
        static byte[] Encoded(int length, Func<byte[]> encode)
        {
            try
            {
                var data = encode();
                if (data?.Length == length)
                    return data;
                Log.Debug($"BikeDisplay: default of {length} bytes came out as {data?.Length}");
            }
            catch (Exception e)
            {
                Log.Debug($"BikeDisplay: default of {length} bytes failed: {e.Message}");
            }
            return new byte[length];
        }
    }
}
