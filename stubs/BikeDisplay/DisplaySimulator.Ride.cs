// device stand-in for the e-bike display: the ride it reports. A deterministic profile (standstill for
// 1 s, up to CruiseSpeed in 4 s, then steady; down to 0 in 3 s after StopRide) drives the live frames
// 0x3A/0x01 and the statistics 0x0B; assist, mode, light and lock come from the app's last writes.
using System;
using System.Linq;

namespace BikeDisplay
{
    public partial class DisplaySimulator
    {
        readonly DateTime clockStart;
        double clockBase, clockRealBase, timeScale = 1;
        double? rideStart, rideStop;
        double stopFromSpeed, lastAdvance, usedAh;

        // Statistics in their units: Wh, Ah, hours, km (odometer); Wh, Ah, minutes, km, km/h (trip); per battery Wh, Ah, km, cycles, Rseries.
        double odoWh, odoAh, odoHours, odoKm, tripWh, tripAh, tripMinutes, tripKm, tripMaxSpeed, odoOffset, odoReserved;
        readonly double[] batteryWh = new double[3], batteryAh = new double[3], batteryKm = new double[3], batteryCycles = new double[3], batteryRseries = new double[3];

        /// <summary>Ride time runs this many times faster than real time (tests raise it).</summary>
        public double TimeScale
        {
            get => timeScale;
            set { lock (sync) { clockBase = Now(); clockRealBase = (DateTime.UtcNow - clockStart).TotalSeconds; timeScale = value; } }
        }
        /// <summary>Starts a ride when the app connects, unless one is under way.</summary>
        public bool AutoStartRide { get; set; } = true;
        /// <summary>Speed of the ride once up to speed (km/h), capped by the max speed of the mode in the settings.</summary>
        public double CruiseSpeed { get; set; } = 22;
        /// <summary>Level 3 is in every level table (nine, five and three levels).</summary>
        public byte AssistLevel { get; set; } = 3;
        /// <summary>Mode type of the live frames: 0 road, 1 off-road.</summary>
        public byte Mode { get; set; }
        public bool Light { get; set; }
        public bool Lock { get; set; }
        public byte ErrorCode { get; set; }
        /// <summary>State of charge when the ride starts (%).</summary>
        public double StartBattery { get; set; } = 95;
        public bool Riding => rideStart != null && rideStop == null;
        public double Speed { get { lock (sync) return SpeedAt(Now()); } }

        double Now() => clockBase + ((DateTime.UtcNow - clockStart).TotalSeconds - clockRealBase) * timeScale;

        public void OnConnected()
        {
            if (AutoStartRide && !Riding)
                StartRide();
        }

        public void StartRide()
        {
            lock (sync)
            {
                Advance();
                rideStart = Now();
                rideStop = null;
            }
        }

        public void StopRide()
        {
            lock (sync)
            {
                Advance();
                if (!Riding)
                    return;
                stopFromSpeed = SpeedAt(Now());
                rideStop = Now();
            }
        }

        double SpeedAt(double t)
        {
            if (rideStart == null || t < rideStart)
                return 0;
            double maxSpeed = Settings[Mode == 0 ? 6 : 7];
            double cruise = maxSpeed > 0 ? Math.Min(CruiseSpeed, maxSpeed) : CruiseSpeed;
            if (rideStop != null && t >= rideStop)
                return Math.Max(0, stopFromSpeed * (1 - (t - rideStop.Value) / 3));
            double ride = t - rideStart.Value;
            return ride < 1 ? 0 : cruise * Math.Min(1, (ride - 1) / 4);
        }

        double CurrentAt(double speed) => speed > 0.5 ? 1.5 + 1.2 * AssistLevel : 0.2;

        // Battery 1 of the settings: low and high voltage and capacity, raw x0.01.
        double Capacity => U16(Settings, 13) > 0 ? U16(Settings, 13) * 0.01 : 14;
        double BatteryPercent => Math.Clamp(100 * (1 - usedAh / Capacity) - (100 - StartBattery), 0, 100);

        double VoltageAt(double current)
        {
            double low = U16(Settings, 9) * 0.01, high = U16(Settings, 11) * 0.01;
            if (low <= 0 || high <= low)
            {
                low = 30;
                high = 42;
            }
            return low + (high - low) * BatteryPercent / 100 - 0.05 * current;
        }

        /// <summary>Integrates the ride up to now in steps of at most 1 s.</summary>
        void Advance()
        {
            double now = Now();
            while (lastAdvance < now)
            {
                double step = Math.Min(1, now - lastAdvance);
                double speed = SpeedAt(lastAdvance + step / 2), current = CurrentAt(speed);
                double ah = current * step / 3600, wh = VoltageAt(current) * ah, km = speed * step / 3600;
                usedAh += ah;
                odoWh += wh; tripWh += wh; batteryWh[0] += wh;
                odoAh += ah; tripAh += ah; batteryAh[0] += ah;
                odoKm += km; tripKm += km; batteryKm[0] += km;
                batteryCycles[0] += ah / Capacity;
                if (speed > 0)
                {
                    odoHours += step / 3600;
                    tripMinutes += step / 60;
                    tripMaxSpeed = Math.Max(tripMaxSpeed, speed);
                }
                lastAdvance += step;
            }
        }

        byte[] LiveV04()
        {
            Advance();
            double speed = SpeedAt(Now()), current = CurrentAt(speed);
            var data = new byte[20];
            PutU16(data, 0, VoltageAt(current) * 100);
            PutU16(data, 2, speed * 100);
            PutU16(data, 4, current * 10);
            data[6] = (byte)Math.Round(BatteryPercent);
            data[7] = (byte)(speed > 0 ? 3 * speed : 0);
            data[8] = (byte)(speed > 0 ? 12 : 0);
            data[10] = 25 + 50;
            data[11] = (byte)(25 + 1.5 * current + 50);
            data[12] = (byte)(25 + current + 50);
            data[13] = 25 + 50;
            data[14] = ErrorCode;
            data[15] = (byte)((Light ? 0xC0 : 0) | (Lock ? 0x10 : 0));
            data[16] = (byte)((AssistLevel << 4) | (Mode & 0x0F));
            data[17] = 12;
            return data;
        }

        byte[] LiveV01()
        {
            Advance();
            double speed = SpeedAt(Now()), current = CurrentAt(speed);
            var data = new byte[12];
            PutU16(data, 0, VoltageAt(current) * 100);
            PutU16(data, 2, speed * 100);
            PutU16(data, 4, current * 100);
            data[6] = 25;
            data[7] = (byte)(25 + 1.5 * current);
            data[8] = (byte)((AssistLevel << 4) | (Mode & 0x0F));
            data[9] = ErrorCode;
            data[10] = (byte)Math.Round(BatteryPercent);
            data[11] = (byte)((Light ? 0x80 : 0) | (Lock ? 0x40 : 0));
            return data;
        }

        // 0x0B layout: odometer energy x100 Wh, capacity x0.1 Ah, time h, distance km; trip energy Wh, capacity x0.01 Ah,
        // time min, distance x0.1 km, max speed (byte); batteries 0..2 from byte 17, 10 bytes each; odometer offset at 47.
        void LoadStats(byte[] raw)
        {
            odoWh = U16(raw, 0) * 100; odoAh = U16(raw, 2) * 0.1; odoHours = U16(raw, 4); odoKm = U16(raw, 6);
            tripWh = U16(raw, 8); tripAh = U16(raw, 10) * 0.01; tripMinutes = U16(raw, 12); tripKm = U16(raw, 14) * 0.1; tripMaxSpeed = raw[16];
            for (int b = 0; b < 3; b++)
            {
                int at = 17 + 10 * b;
                batteryWh[b] = U16(raw, at) * 100; batteryAh[b] = U16(raw, at + 2) * 0.1; batteryKm[b] = U16(raw, at + 4);
                batteryCycles[b] = U16(raw, at + 6) * 0.1; batteryRseries[b] = U16(raw, at + 8) * 0.1;
            }
            odoOffset = U16(raw, 47);
            odoReserved = raw[49];
        }

        byte[] Stats()
        {
            Advance();
            var raw = new byte[50];
            // Counters are whole counts of their unit, so fractions are cut off.
            void Put(int at, double value) => PutU16(raw, at, Math.Floor(value + 1e-6));
            Put(0, odoWh / 100); Put(2, odoAh / 0.1); Put(4, odoHours); Put(6, odoKm);
            Put(8, tripWh); Put(10, tripAh / 0.01); Put(12, tripMinutes); Put(14, tripKm / 0.1);
            raw[16] = (byte)Math.Min(255, tripMaxSpeed);
            for (int b = 0; b < 3; b++)
            {
                int at = 17 + 10 * b;
                Put(at, batteryWh[b] / 100); Put(at + 2, batteryAh[b] / 0.1); Put(at + 4, batteryKm[b]);
                Put(at + 6, batteryCycles[b] / 0.1); Put(at + 8, batteryRseries[b] / 0.1);
            }
            Put(47, odoOffset);
            raw[49] = (byte)odoReserved;
            return raw;
        }

        void ResetTrip()
        {
            Advance();
            tripWh = tripAh = tripMinutes = tripKm = tripMaxSpeed = 0;
        }

        void ResetOdo()
        {
            Advance();
            odoWh = odoAh = odoHours = odoKm = 0;
        }

        void ResetBattery(byte battery)
        {
            Advance();
            if (battery > 2)
                return;
            batteryWh[battery] = batteryAh[battery] = batteryKm[battery] = 0;
            if (battery == 0)
                usedAh = 0;
        }

        // 0x04: byte 0 road mode (bits 7-6), torch (5-4), assist level (3-0); byte 1 update bits road mode 3, torch 2, assist 1.
        void ApplyAppStatus(byte[] data)
        {
            if (data.Length < 2)
                return;
            if ((data[1] & 0x08) != 0)
                SetMode((byte)(data[0] >> 6));
            if ((data[1] & 0x04) != 0)
                Light = ((data[0] >> 4) & 0x03) != 0;
            if ((data[1] & 0x02) != 0)
                ChangeLevel((byte)(data[0] & 0x0F));
        }

        void SetMode(byte mode)
        {
            Advance();
            Mode = (byte)(mode & 0x0F);
        }

        /// <summary>
        /// 0xFF one level up, 0xFE one down through the levels of the settings (0..9, or 0, 3, 6, 9 for three and 0, 1, 3, 5, 7, 9
        /// for five), otherwise the level itself, 0..9.
        /// </summary>
        void ChangeLevel(byte value)
        {
            Advance();
            int[] levels = (Settings[2] >> 4) switch { 3 => new[] { 0, 3, 6, 9 }, 5 => new[] { 0, 1, 3, 5, 7, 9 }, _ => new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 } };
            int level = value == 0xFF ? levels.FirstOrDefault(l => l > AssistLevel, AssistLevel) : value == 0xFE ? levels.LastOrDefault(l => l < AssistLevel, AssistLevel) : value;
            AssistLevel = (byte)Math.Clamp(level, 0, 9);
        }

        static ushort U16(byte[] data, int at) => (ushort)(data[at] | data[at + 1] << 8);

        static void PutU16(byte[] data, int at, double value)
        {
            var raw = (ushort)Math.Clamp(Math.Round(value), 0, ushort.MaxValue);
            data[at] = (byte)raw;
            data[at + 1] = (byte)(raw >> 8);
        }
    }
}
