namespace SydeLio.Models
{
    /// <summary>
    /// Live/Settings Kunteng protocol model
    /// </summary>
    public class KuntengModel
    {
        /// <summary>
        /// Wheel size
        /// </summary>
        public PickerTwoBytes WheelSize { get; set; }
        /// <summary>
        /// Maximum/limit speed in kph
        /// </summary>
        public byte SpeedLimit { get; set; }
        /// <summary>
        /// Current assist level
        /// </summary>
        public byte AssistLevel { get; set; }
        /// <summary>
        /// Max current in A
        /// </summary>
        public byte P1 { get; set; }
        /// <summary>
        /// Voltage cutoff
        /// </summary>
        public byte P2 { get; set; }
        /// <summary>
        /// Pedal assist sensor manget counyer
        /// </summary>
        public byte P3 { get; set; }
        /// <summary>
        /// Speed sensor magnet counter
        /// </summary>
        public byte P4 { get; set; }
        /// <summary>
        /// ASI
        /// </summary>
        public byte P5 { get; set; }
        /// <summary>
        /// Walk speed in kph
        /// </summary>
        public byte C1 { get; set; }
        /// <summary>
        /// Backlight brightness
        /// </summary>
        public byte C2 { get; set; }
        /// <summary>
        /// These fields have no documented meaning here.
        /// </summary>
        public byte C4 { get; set; }
        public byte C5 { get; set; }
        public byte C12 { get; set; }
        /// <summary>
        /// Overspeed in kph
        /// </summary>
        public byte C13 { get; set; }
        public byte C14 { get; set; }
        /// <summary>
        /// Compares the wheel by Name only, and leaves AssistLevel out, since that is a live value
        /// and not a setting. Throws if either WheelSize is null.
        /// </summary>
        public bool IsEqual(KuntengModel model)
        {
            return model != null &&
                WheelSize.Name == model.WheelSize.Name && 
                SpeedLimit == model.SpeedLimit && 
                P1 == model.P1 && 
                P2 == model.P2 && 
                P3 == model.P3 && 
                P4 == model.P4 && 
                P5 == model.P5 && 
                C1 == model.C1 && 
                C2 == model.C2 && 
                C4 == model.C4 && 
                C5 == model.C5 && 
                C12 == model.C12 && 
                C13 == model.C13 && 
                C14 == model.C14;
        }

        public override string ToString()
        {
            // WheelSize may be null here, hence the null-conditional.
            return $"KuntengModel: {WheelSize?.Name} - {SpeedLimit} - {AssistLevel} - {P1} - {P2} - {P3} - {P4} - {P5} - {C1} - {C2} - {C4} - {C5} - {C12} - {C13} - {C14}";
        }
    }
}
