/*
 * Holds the editable Kunteng motor settings for two profiles, road and off-road, and packs them
 * back into 13-byte controller frames. It starts either from two raw byte arrays, each decoded by
 * KuntengMotorExtractor into a KuntengModel, or from two models directly; each stored value is
 * matched against a KuntengDefinitions entry list to choose the picker selection. P1, P2, P3, C1,
 * C2 and wheel size are read from the road model only and shared by both profiles, while speed
 * limit, assist level, P4/C4, C5, C12, C13 and C14 have one value per profile. The frame builders
 * pack the selections with MaskByte, and getWriteFrame, GetWriteRequest and StoreSettings use both
 * frames to send or persist the settings. P1 must parse as a byte before any frame is built.
 */
using System.Linq;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;

namespace SydeLio.ViewModels
{
    public class KuntengSettingsSmartViewModel : SimpleBaseViewModel
    {
        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Decodes each raw array from offset 0 and chains to the model constructor with the road
        /// result first, so argument order decides which profile each array feeds.
        /// </summary>
        public KuntengSettingsSmartViewModel(byte[] road, byte[] offRoad) :
            this(new KuntengMotorExtractor(road, 0).Extract, new KuntengMotorExtractor(offRoad, 0).Extract)
        {
        }

        #region private properties with default values

        /// <summary>
        /// Keeps P1 as text so the entry box can show what was typed; it is parsed to a byte only
        /// when a frame is built or ValidInputs is read.
        /// </summary>
        public string p1 = KuntengDefinitions.P1Default;

        /// <summary>
        /// Each picker starts at a KuntengDefinitions default; the model constructor reassigns
        /// every one of these except selectedC12, so the defaults mostly last only until then.
        /// </summary>
        private PickerByte selectedP2 = KuntengDefinitions.P2Default;
        private PickerByte selectedP3 = KuntengDefinitions.P3Default;

        private PickerByte selectedC1 = KuntengDefinitions.C1Default;
        private PickerByte selectedC2 = KuntengDefinitions.C2Default;
        private PickerByte selectedC12 = KuntengDefinitions.C12Default;

        private PickerTwoBytes selectedWheelSize = KuntengDefinitions.WheelSizeDefault;

        private PickerByte selectedSpeedLimitRoad = KuntengDefinitions.SpeedLimitRoadDefault;
        private PickerByte selectedSpeedLimitOffRoad = KuntengDefinitions.SpeedLimitOffRoadDefault;

        private PickerByte selectedAssistLevelRoad = KuntengDefinitions.AssistLevelRoadDefault;
        private PickerByte selectedAssistLevelOffRoad = KuntengDefinitions.AssistLevelOffRoadDefault;

        private PickerTwoBytes selectedP4C4Road = KuntengDefinitions.P4C4RoadDefault;
        private PickerTwoBytes selectedP4C4OffRoad = KuntengDefinitions.P4C4OffRoadDefault;

        private PickerByte selectedC5Road = KuntengDefinitions.C5RoadDefault;
        private PickerByte selectedC5OffRoad = KuntengDefinitions.C5OffRoadDefault;
        #endregion
        public KuntengSettingsSmartViewModel(KuntengModel dataRoad, KuntengModel dataOffRoad) : base()
        {
            // Goes through the validating setter; the text of a byte always parses, so it is
            // stored.
            P1 = dataRoad.P1.ToString();
            
            // FirstOrDefault matches on the stored byte; when no entry has that value the
            // selection becomes the type's default instead of keeping the field default.
            SelectedP2 = KuntengDefinitions.P2Entries.FirstOrDefault(a => a.Value == dataRoad.P2);
            SelectedP3 = KuntengDefinitions.P3Entries.FirstOrDefault(a => a.Value == dataRoad.P3);
            
            SelectedC1 = KuntengDefinitions.C1Entries.FirstOrDefault(a => a.Value == dataRoad.C1);
            SelectedC2 = KuntengDefinitions.C2Entries.FirstOrDefault(a => a.Value == dataRoad.C2);
            
            // Assigns the field directly, so no change notification fires for wheel size here,
            // unlike the other selections; both LSB and MSB must match one entry.
            selectedWheelSize = KuntengDefinitions.WheelSizeEntries.FirstOrDefault(a => a.LSB == dataRoad.WheelSize.LSB && a.MSB == dataRoad.WheelSize.MSB);
            
            // Per-profile values are read from their own model, while the shared ones above read
            // dataRoad only, so off-road values for those are not used.
            SelectedSpeedLimitRoad = KuntengDefinitions.SpeedLimitEntries.FirstOrDefault(a => a.Value == dataRoad.SpeedLimit);
            SelectedSpeedLimitOffRoad = KuntengDefinitions.SpeedLimitEntries.FirstOrDefault(a => a.Value == dataOffRoad.SpeedLimit);
            
            SelectedAssistLevelRoad = KuntengDefinitions.AssistLevelEntries.FirstOrDefault(a => a.Value == dataRoad.AssistLevel);
            SelectedAssistLevelOffRoad = KuntengDefinitions.AssistLevelEntries.FirstOrDefault(a => a.Value == dataOffRoad.AssistLevel);
            
            // P4 and C4 share one entry, P4 matched against MSB and C4 against LSB, so a
            // combination absent from P4C4Entries finds no selection.
            SelectedP4C4Road = KuntengDefinitions.P4C4Entries.FirstOrDefault(a => a.MSB == dataRoad.P4 && a.LSB == dataRoad.C4);
            SelectedP4C4OffRoad = KuntengDefinitions.P4C4Entries.FirstOrDefault(a => a.MSB == dataOffRoad.P4 && a.LSB == dataOffRoad.C4);
            
            SelectedC5Road = KuntengDefinitions.C5Entries.FirstOrDefault(a => a.Value == dataRoad.C5);
            SelectedC5OffRoad = KuntengDefinitions.C5Entries.FirstOrDefault(a => a.Value == dataOffRoad.C5);
            
            // These auto-properties raise no change notification when set.
            SelectedC14Road = KuntengDefinitions.C14Entries.FirstOrDefault(a => a.Value == dataRoad.C14);
            SelectedC14OffRoad = KuntengDefinitions.C14Entries.FirstOrDefault(a => a.Value == dataOffRoad.C14);
            
            SelectedC13Road = KuntengDefinitions.C13Entries.FirstOrDefault(a => a.Value == dataRoad.C13);
            SelectedC13OffRoad = KuntengDefinitions.C13Entries.FirstOrDefault(a => a.Value == dataOffRoad.C13);
            
            SelectedC12Road = KuntengDefinitions.C12Entries.FirstOrDefault(a => a.Value == dataRoad.C12);
            SelectedC12OffRoad = KuntengDefinitions.C12Entries.FirstOrDefault(a => a.Value == dataOffRoad.C12);
        }

        #region Getters
        /// <summary>
        /// Item sources for the pickers; they are the lists the constructor searches, so any
        /// selection it makes is one of their entries.
        /// </summary>
        public System.Collections.Generic.IList<PickerByte> P2List => KuntengDefinitions.P2Entries;
        public System.Collections.Generic.IList<PickerByte> P3List => KuntengDefinitions.P3Entries;

        public System.Collections.Generic.IList<PickerByte> C1List => KuntengDefinitions.C1Entries;
        public System.Collections.Generic.IList<PickerByte> C2List => KuntengDefinitions.C2Entries;
        public System.Collections.Generic.IList<PickerByte> C12List => KuntengDefinitions.C12Entries;

        public System.Collections.Generic.IList<PickerTwoBytes> WheelSizeList => KuntengDefinitions.WheelSizeEntries;

        public System.Collections.Generic.IList<PickerByte> SpeedLimitList => KuntengDefinitions.SpeedLimitEntries;
        public System.Collections.Generic.IList<PickerByte> AssistLevelList => KuntengDefinitions.AssistLevelEntries;

        public System.Collections.Generic.IList<PickerTwoBytes> P4C4List => KuntengDefinitions.P4C4Entries;

        public System.Collections.Generic.IList<PickerByte> C5List => KuntengDefinitions.C5Entries;
        public System.Collections.Generic.IList<PickerByte> C14List => KuntengDefinitions.C14Entries;
        public System.Collections.Generic.IList<PickerByte> C13List => KuntengDefinitions.C13Entries;

        public PickerByte SelectedC14Road { get; set; }
        public PickerByte SelectedC14OffRoad { get; set; }

        public PickerByte SelectedC13Road { get; set; }
        public PickerByte SelectedC13OffRoad { get; set; }

        public PickerByte SelectedC12Road { get; set; }
        public PickerByte SelectedC12OffRoad { get; set; }

        #endregion

        public string P1 {
            get => p1;
            set
            {
                try
                {
                    // Parsing only validates the text; the parsed byte is discarded. Text outside
                    // 0 to 255, such as "300" or "abc", throws and lands in the catch.
                    byte.Parse(value);
                }
                catch
                {
                    // Rejected text is not stored, except the empty string, which is kept so the
                    // box can be cleared.
                    if (value == "")
                        p1 = value;

                    // Raised even when nothing was stored, so a bound view rereads P1 and shows
                    // the last accepted text in place of the rejected input.
                    OnPropertyChanged();
                    return;
                }

                // Notifies only when the accepted text differs from the stored one.
                if (p1 != value)
                {
                    p1 = value;
                    OnPropertyChanged();
                }

            }
        }

        public PickerByte SelectedP2 {
            get => selectedP2;
            set
            {
                // Stores and notifies only when the value differs by the type's != operator; the
                // setters below follow the same pattern.
                if (selectedP2 != value)
                {
                    selectedP2 = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerByte SelectedP3 {
            get => selectedP3;
            set
            {
                if (selectedP3 != value)
                {
                    selectedP3 = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerByte SelectedC1 {
            get => selectedC1;
            set
            {
                if (selectedC1 != value)
                {
                    selectedC1 = value;
                    OnPropertyChanged();
                }
            }
        }
        public PickerByte SelectedC2 {
            get => selectedC2;
            set
            {
                if (selectedC2 != value)
                {
                    selectedC2 = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerByte SelectedC12 {
            get => selectedC12;
            set
            {
                if (selectedC12 != value)
                {
                    selectedC12 = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerTwoBytes SelectedWheelSize {
            get => selectedWheelSize;
            set
            {
                if (selectedWheelSize != value)
                {
                    selectedWheelSize = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerByte SelectedSpeedLimitRoad {
            get => selectedSpeedLimitRoad;
            set
            {
                if (selectedSpeedLimitRoad != value)
                {
                    selectedSpeedLimitRoad = value;
                    OnPropertyChanged();
                }
            }
        }
        public PickerByte SelectedSpeedLimitOffRoad {
            get => selectedSpeedLimitOffRoad;
            set
            {
                if (selectedSpeedLimitOffRoad != value)
                {
                    selectedSpeedLimitOffRoad = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerByte SelectedAssistLevelRoad {
            get => selectedAssistLevelRoad;
            set
            {
                if (selectedAssistLevelRoad != value)
                {
                    selectedAssistLevelRoad = value;
                    OnPropertyChanged();
                }
            }
        }
        public PickerByte SelectedAssistLevelOffRoad {
            get => selectedAssistLevelOffRoad;
            set
            {
                if (selectedAssistLevelOffRoad != value)
                {
                    selectedAssistLevelOffRoad = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerTwoBytes SelectedP4C4Road {
            get => selectedP4C4Road;
            set
            {
                if (selectedP4C4Road != value)
                {
                    selectedP4C4Road = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerTwoBytes SelectedP4C4OffRoad {
            get => selectedP4C4OffRoad;
            set
            {
                if (selectedP4C4OffRoad != value)
                {
                    selectedP4C4OffRoad = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerByte SelectedC5Road {
            get => selectedC5Road;
            set
            {
                if (selectedC5Road != value)
                {
                    selectedC5Road = value;
                    OnPropertyChanged();
                }
            }
        }

        public PickerByte SelectedC5OffRoad {
            get => selectedC5OffRoad;
            set
            {
                if (selectedC5OffRoad != value)
                {
                    selectedC5OffRoad = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only P1 is free text, so only it is checked; "" passes the setter but fails here, and
        /// the frame builders would throw on it.
        /// </summary>
        public bool ValidInputs
        {
            get
            {
                var valid = true;
                try
                {
                    byte.Parse(P1);
                }
                catch
                {
                    valid = false;
                }

                return valid;
            }
        }

        /// <summary>
        /// Builds the road frame: shared settings plus the road selections, each masked and shifted
        /// into its byte by the Frame.Kunteng layout.
        /// </summary>
        public byte[] getKuntengRoadDataFrame()
        {
            var dataFrame = new byte[13];
            dataFrame[0] = KuntengDefinitions.P5Default;

            // Byte 1 is set to zero; byte 5 is never assigned and stays zero because a new byte
            // array starts zero-filled.
            dataFrame[1] = 0;
            // Two fields are OR-ed into one byte, so their masked and shifted bits must occupy
            // separate positions to survive.
            dataFrame[2] = (byte)(
                MaskByte(SelectedSpeedLimitRoad.Value, Frame.Kunteng.SpeedLimitLSB) |
                MaskByte(SelectedWheelSize.LSB, Frame.Kunteng.WheelSizeLSB)
            );

            // Throws if P1 is empty or not a byte, so callers need ValidInputs to be true first.
            dataFrame[3] = byte.Parse(P1);

            // The speed limit is split across bytes: its low bits go to byte 2 and the bits from 5
            // upward are shifted down here, e.g. 45 >> 5 = 1, before SpeedLimitMSB masks and
            // positions them.
            dataFrame[4] = (byte)(
                MaskByte(SelectedWheelSize.MSB, Frame.Kunteng.WheelSizeMSB) |
                MaskByte((byte)(SelectedSpeedLimitRoad.Value >> 5), Frame.Kunteng.SpeedLimitMSB) |
                MaskByte(SelectedP4C4Road.MSB, Frame.Kunteng.P4) |
                MaskByte(SelectedP3.Value, Frame.Kunteng.P3) |
                MaskByte(SelectedP2.Value, Frame.Kunteng.P2)
                );
            
            dataFrame[6] = (byte)(
                MaskByte(SelectedC1.Value, Frame.Kunteng.C1) |
                MaskByte(SelectedC2.Value, Frame.Kunteng.C2)
                );

            // Reads the C5 backing field, which holds the same value as SelectedC5Road.
            dataFrame[7] = (byte)(
                MaskByte(SelectedC14Road.Value, Frame.Kunteng.C14) |
                MaskByte(selectedC5Road.Value, Frame.Kunteng.C5)
                );

            // C4 is the LSB half of the combined P4/C4 selection; its MSB half went into byte 4.
            dataFrame[8] = MaskByte(selectedP4C4Road.LSB, Frame.Kunteng.C4);
            dataFrame[9] = MaskByte(SelectedC12Road.Value, Frame.Kunteng.C12);
            dataFrame[10] = MaskByte(SelectedC13Road.Value, Frame.Kunteng.C13);
            // Bytes 11 and 12 are fixed constants, not taken from any selection.
            dataFrame[11] = KuntengDefinitions.Byte11_Default;
            dataFrame[12] = KuntengDefinitions.Byte12_Default;

            // Each call logs the frame as hex, so building both frames logs twice.
            Util.sendInfoLogMessage("Kunteng Road:" + Util.BytesToHexString(dataFrame));
            return dataFrame;
        }

        /// <summary>
        /// Same layout as the road frame; only speed limit, P4/C4, C5, C12, C13 and C14 come from
        /// off-road selections, so the two frames differ only in those fields.
        /// </summary>
        public byte[] getKuntengOffRoadDataFrame()
        {
            var dataFrame = new byte[13];
            dataFrame[0] = KuntengDefinitions.P5Default;
            
            dataFrame[1] = 0;
            dataFrame[2] = (byte)(
                MaskByte(SelectedSpeedLimitOffRoad.Value, Frame.Kunteng.SpeedLimitLSB) |
                MaskByte(SelectedWheelSize.LSB, Frame.Kunteng.WheelSizeLSB)
            );

            dataFrame[3] = byte.Parse(P1);

            dataFrame[4] = (byte)(
                MaskByte(SelectedWheelSize.MSB, Frame.Kunteng.WheelSizeMSB) |
                MaskByte((byte)(SelectedSpeedLimitOffRoad.Value >> 5), Frame.Kunteng.SpeedLimitMSB) |
                MaskByte(SelectedP4C4OffRoad.MSB, Frame.Kunteng.P4) |
                MaskByte(SelectedP3.Value, Frame.Kunteng.P3) |
                MaskByte(SelectedP2.Value, Frame.Kunteng.P2)
                );

            dataFrame[6] = (byte)(
                MaskByte(SelectedC1.Value, Frame.Kunteng.C1) |
                MaskByte(SelectedC2.Value, Frame.Kunteng.C2)
                );

            dataFrame[7] = (byte)(
                MaskByte(SelectedC14OffRoad.Value, Frame.Kunteng.C14) |
                MaskByte(selectedC5OffRoad.Value, Frame.Kunteng.C5)
                );

            dataFrame[8] = MaskByte(selectedP4C4OffRoad.LSB, Frame.Kunteng.C4);
            dataFrame[9] = MaskByte(SelectedC12OffRoad.Value, Frame.Kunteng.C12);
            dataFrame[10] = MaskByte(SelectedC13OffRoad.Value, Frame.Kunteng.C13);
            dataFrame[11] = KuntengDefinitions.Byte11_Default;
            dataFrame[12] = KuntengDefinitions.Byte12_Default;

            Util.sendInfoLogMessage("Kunteng OffRoad:" + Util.BytesToHexString(dataFrame));

            return dataFrame;
        }

        /// <summary>
        /// Produces the road frame followed by the off-road frame, 13 bytes each, so 26 bytes when
        /// concatenated.
        /// </summary>
        public byte[] getWriteFrame()
        {
            var first = getKuntengRoadDataFrame();
            var second = getKuntengOffRoadDataFrame();
            return new byte[][] { first, second }.ConcatArrays();
        }

        /// <summary>
        /// Keeps only the bits in Mask, then shifts them into place; the byte cast drops anything
        /// pushed past bit 7. For example, value 5 with Mask 0x03 and Shift 6 gives (5 &amp; 3)
        /// &lt;&lt; 6 = 64.
        /// </summary>
        private byte MaskByte(byte value, FrameItem frameItem)
        {
            return (byte)((value & frameItem.Mask) << frameItem.Shift);
        }

        /// <summary>
        /// Clones the KuntengWriteV09 request template with both frames as its payload.
        /// </summary>
        public RequestModel GetWriteRequest()
        {
            return Request.KuntengWriteV09.Clone(getWriteFrame());
        }

        /// <summary>
        /// Rebuilds both frames, so P1 must be valid, and saves each under its own key.
        /// </summary>
        public void StoreSettings()
        {
            DBCache.SaveSettings(DBKey.KUNTENG_ROAD, getKuntengRoadDataFrame());
            DBCache.SaveSettings(DBKey.KUNTENG_OFFROAD, getKuntengOffRoadDataFrame());
        }
    }
}
