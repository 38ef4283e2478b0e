/*
 * Groups the app's enumerations as nested types of one class, so members are written
 * Enums.Type.Member. Most members carry explicit numbers that do not follow declaration order. Any
 * cast between these enums and integers depends on those values, not on positions.
 */
namespace SydeLio.Utils
{
    public class Enums
    {
        public Enums()
        {

        }

        /// <summary>
        /// Numbers do not follow declaration order (BafangSwap is 4 while Lishui is 2), and 240 and
        /// 254 sit well past the rest, so a new member needs an unused value, not the next
        /// position.
        /// </summary>
        public enum BikeProtocol
        {
            Auto = 0,
            Bafang = 1,
            BafangSwap = 4,
            Lishui = 2,
            LishuiSwap = 5,
            Kunteng = 3,
            KuntengSwap = 6,
            Tongsheng = 7,
            TongshengSwap = 8,
            Asi = 9,
            AsiSwap = 10,
            AsiLuna = 11,
            Sydelio = 12,
            SydelioSwap = 13,
            Vesc = 14,
            VescSwap = 15,
            CanStarUnion = 16,
            CanBafang = 17,
            Li2 = 18,
            Li2Swap = 19,
            Levcan = 20,
            BafangDealer = 240,
            Test = 254
        }

        public enum Modes
        {
            Road = 0,
            OffRoad = 1,
            Speed = 2,
            Garvevo = 3
        }

        public enum RalteVanModes
        {
            EPAC = 0,
            Road = 1,
            OffRoad = 2
        }

        public enum LishuiRunningStrategy
        {
            Normal = 0,
            CurrentSimulation = 1,
            RadPower = 2,
        }

        public enum SearchListColorTypes
        {
            Connected = 0,
            Disconnected = 1,
            ConnectionLost = 2,
            InRage = 3,
            InDB = 4,
            Default = 5
        }

        public enum GraphLine
        {
            Voltage = 0,
            Current = 1,
            Speed = 2,
            Altitude = 3,
            Battery = 4,
            DisplayTemp = 5,
            MotorTemp = 6,
            SpeedGps = 7,
            AccuracyPosition = 8,
            BatteryTemp = 9,
            ControllerTemp = 10,
            Efficiency = 11,
            Power = 12,
            PedalCadence = 13,
            HumanTorque = 14,
            HeartRate = 15,
            AssistLevel = 16,
            AssistMode = 17,
            ErrorCode = 18
        }

        /// <summary>
        /// The two values sit at the top of the byte range, 0xFF and 0xFE, not at 0 and 1.
        /// </summary>
        public enum AppEventLevelChangeType {
            IncreaseLevel = 0xFF,
            DecreaseLevel = 0xFE
        }

        public enum AppLanguages
        {
            English = 0,
            Italian = 1,
            Spanish = 2,
            German = 3,
        }

        /// <summary>
        /// Backed by byte, so every value fits in one byte; 3 and 4 are left unused.
        /// </summary>
        public enum Authentication : byte
        {
            Trial = 0,
            OK = 1,
            Dealer = 2,
            None = 5,
            Reserved = 6,
            WrongCode = 7,
            TrialExpired = 8,
            Error = 9,
            Register = 10,
            OutOfOrder = 11
        }

        public enum DashboardVersions
        {
            V1 = 0,
            V2 = 1,
            V3 = 2,
            Test = 3
        }

        public enum BuildCustomer
        {
            SydeLio = 0,
            RalteVan = 1,
            GARVEVO = 2,
            aldaRia = 3
        }

        /// <summary>
        /// ThreeLevels and FiveLevels equal their level counts, but NineLevels is 0, so the number
        /// cannot be used as a count directly.
        /// </summary>
        public enum AssistLevelsType {
            NineLevels = 0,
            ThreeLevels = 3,
            FiveLevels = 5
        }

        public enum AsiLockedStatus {
            Unknown = 0,
            Unlocked = 1,
            Locked = 2
        }

        /// <summary>
        /// Only 1, 3 and 6 are defined; casting any other number gives an unnamed value.
        /// </summary>
        public enum ElsaRiaActivationStatus {
            Pending = 1,
            Activated = 3,
            WrongCode = 6
        }
    }
}
