/*
 * Turns a profile's flat list of setting entries into the entries a settings screen shows, adding
 * combined entries that stand for a Road/OffRoad pair or for the three views of
 * BafangDisplayReadAll. GenerateViewableList builds the list and then calls UpdateOnSettingEnabled
 * once so the Bafang groups start out in agreement. UpdateOnSettingEnabled and
 * UpdateOnSettingDisabled keep the Bafang Motor, Display and App groups from being on together
 * when a user toggles an entry. GenerateListOfNewProfileSelectedSettings goes the other way,
 * mapping chosen combined entries back to the stored entries they stand for. All rules match
 * entries only by exact name or name substring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydeLio.Utils;

namespace SydeLio.ModelsApi
{
    public class DisplayedSettingBytesList : List<DisplayedSettingBytes>
    {
        /// <summary>
        /// When true, UpdateOnSettingEnabled does nothing, so a new profile can have entries from
        /// several Bafang groups selected at once.
        /// </summary>
        private bool _isNewProfile = false;

        public DisplayedSettingBytesList()
        { }
        /// <summary>
        /// Passes this list to each new entry it creates.
        /// </summary>
        public DisplayedSettingBytesList(List<SettingBytes> settingsBytesList, bool isNewProfile) : base()
        {
            _isNewProfile = isNewProfile;

            foreach (SettingBytes settingBytes in settingsBytesList)
            {
                Add(new DisplayedSettingBytes(this, settingBytes));
            }
        }

        public static DisplayedSettingBytesList GenerateViewableList(List<SettingBytes> settingsBytesList, bool isNewProfile)
        {
            // A null input gives an empty list, which gets no combined entries, and the final
            // group update then receives null and does nothing.
            if (settingsBytesList == null)
            {
                settingsBytesList = new List<SettingBytes>();
            }

            DisplayedSettingBytesList displayedSettingBytesList = new DisplayedSettingBytesList(settingsBytesList, isNewProfile);

            // Picks the first Bafang motor entry as the group to enable at the end; Find returns
            // null when none exists, leaving later steps to choose a fallback.
            var previouslyEnabledSetting = displayedSettingBytesList.Find(b => { return (b.name == "BafangMotorBasic" || b.name == "BafangMotorPedal" || b.name == "BafangMotorThrottle"); });
            // now need to create the new read all from the get all settings
            if (displayedSettingBytesList.Any(b => { return b.name == "BafangDisplayReadAll"; }))
            {
                DisplayedSettingBytes displayAll = displayedSettingBytesList.Find(b => { return b.name == "BafangDisplayReadAll"; });
                // The three display views copy BafangDisplayReadAll's id and value, so they stand
                // for the same stored entry; if several entries carry that name, only the first is
                // copied.
                DisplayedSettingBytes displayAllBasic = new DisplayedSettingBytes(displayedSettingBytesList, displayAll.id, "BafangDisplayAllBasic", displayAll.value);
                displayedSettingBytesList.Add(displayAllBasic);

                displayedSettingBytesList.Add(new DisplayedSettingBytes(displayedSettingBytesList, displayAll.id, "BafangDisplayAllPedal", displayAll.value));
                displayedSettingBytesList.Add(new DisplayedSettingBytes(displayedSettingBytesList, displayAll.id, "BafangDisplayAllThrottle", displayAll.value));

                if (previouslyEnabledSetting == null)
                {
                    previouslyEnabledSetting = displayAllBasic; // force update with it
                }
            }

            if (displayedSettingBytesList.Any(b => { return b.name == "BafangRoadBasic"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "BafangOffRoadBasic"; }))
                {
                    // Combined app entries get id 0 and an empty value because they carry no data
                    // of their own; each is added only when both its road and off-road entries
                    // exist, and the first one added becomes the fallback group when no motor or
                    // display entry set it.
                    DisplayedSettingBytes baBasic = new DisplayedSettingBytes(displayedSettingBytesList, 0, "BafangAppBasic", "");
                    displayedSettingBytesList.Add(baBasic);
                    if (previouslyEnabledSetting == null)
                    {
                        previouslyEnabledSetting = baBasic; // force update with it
                    }
                }
            }

            if (displayedSettingBytesList.Any(b => { return b.name == "BafangRoadPedal"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "BafangOffRoadPedal"; }))
                {
                    DisplayedSettingBytes baPedal = new DisplayedSettingBytes(displayedSettingBytesList, 0, "BafangAppPedal", "");
                    displayedSettingBytesList.Add(baPedal);
                    if (previouslyEnabledSetting == null)
                    {
                        previouslyEnabledSetting = baPedal; // force update with it
                    }
                }
            }

            if (displayedSettingBytesList.Any(b => { return b.name == "BafangRoadThrottle"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "BafangOffRoadThrottle"; }))
                {
                    DisplayedSettingBytes baThrottle = new DisplayedSettingBytes(displayedSettingBytesList, 0, "BafangAppThrottle", "");
                    displayedSettingBytesList.Add(baThrottle);
                    if (previouslyEnabledSetting == null)
                    {
                        previouslyEnabledSetting = baThrottle; // force update with it
                    }
                }
            }

            // The non-Bafang pairs below are combined the same way but never become the fallback
            // group, and the group rules skip names without Bafang; names are matched exactly as
            // spelled, including AsssitLevelsMapRoad.
            if (displayedSettingBytesList.Any(b => { return b.name == "AsssitLevelsMapRoad"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "AsssitLevelsMapOffRoad"; }))
                {
                    DisplayedSettingBytes alm = new DisplayedSettingBytes(displayedSettingBytesList, 0, "AssistLevelsMaps", "");
                    displayedSettingBytesList.Add(alm);
                }
            }

            if (displayedSettingBytesList.Any(b => { return b.name == "AsiSettingsRoad"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "AsiSettingsOffRoad"; }))
                {
                    DisplayedSettingBytes alm = new DisplayedSettingBytes(displayedSettingBytesList, 0, "AsiSettings", "");
                    displayedSettingBytesList.Add(alm);
                }
            }

            if (displayedSettingBytesList.Any(b => { return b.name == "AsiLunaSettingsRoad"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "AsiLunaSettingsOffRoad"; }))
                {
                    DisplayedSettingBytes alm = new DisplayedSettingBytes(displayedSettingBytesList, 0, "AsiLunaSettings", "");
                    displayedSettingBytesList.Add(alm);
                }
            }

            
            if (displayedSettingBytesList.Any(b => { return b.name == "LishuiSettingsRoad"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "LishuiSettingsOffRoad"; }))
                {
                    DisplayedSettingBytes alm = new DisplayedSettingBytes(displayedSettingBytesList, 0, "LishuiSettings", "");
                    displayedSettingBytesList.Add(alm);
                }
            }
        
            if (displayedSettingBytesList.Any(b => { return b.name == "KuntengRoad"; }))
            {
                if (displayedSettingBytesList.Any(b => { return b.name == "KuntengOffRoad"; }))
                {
                    DisplayedSettingBytes alm = new DisplayedSettingBytes(displayedSettingBytesList, 0, "KuntengSettings", "");
                    displayedSettingBytesList.Add(alm);
                }
            }

            if (displayedSettingBytesList.Any(i => { return i.name == "BafangMotorTorque"; }))
            {
                if (displayedSettingBytesList.Any(i => { return i.name == "BafangMotorThrottleRead"; }))
                {
                    // The torque entry is removed before IndexOf is read, so the index already
                    // reflects the shortened list; with throttle read at 5 and torque at 2,
                    // removal moves throttle read to 4 and torque is inserted at 5.
                    DisplayedSettingBytes startingTorque = displayedSettingBytesList.First(i => { return i.name == "BafangMotorTorque"; });
                    DisplayedSettingBytes throttleRead = displayedSettingBytesList.First(i => { return i.name == "BafangMotorThrottleRead"; });
                    displayedSettingBytesList.Remove(startingTorque);
                    displayedSettingBytesList.Insert(displayedSettingBytesList.IndexOf(throttleRead) + 1, startingTorque); // insert after BafangMotorThrottleRead
                }
            }
            // Runs the group rules once for the chosen entry; they take effect only when that
            // entry is already Applied and the list is not a new profile.
            displayedSettingBytesList.UpdateOnSettingEnabled(previouslyEnabledSetting);

            return displayedSettingBytesList;
        }

        /// <summary>
        /// Returns fresh SettingBytes copies of the stored entries behind every entry that is both
        /// shown for new profiles and Applied, replacing each combined entry with the road and
        /// off-road entries it stands for.
        /// </summary>
        public List<SettingBytes> GenerateListOfNewProfileSelectedSettings()
        {
            // A set, so that an entry reached twice, such as BafangDisplayReadAll through two of
            // its three views, is returned once.
            HashSet<SettingBytes> listOfSelectedSettings = new HashSet<SettingBytes>();
            foreach(DisplayedSettingBytes sb in this) { 
                if (sb.IsDisplayedInNewProfile && sb.Applied)
                {
                    if (sb.name == "BafangDisplayAllBasic" || sb.name == "BafangDisplayAllPedal" || sb.name == "BafangDisplayAllThrottle")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "BafangDisplayReadAll"; }));
                    }
                    else if (sb.name == "BafangAppBasic")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "BafangRoadBasic"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "BafangOffRoadBasic"; }));
                    }
                    else if (sb.name == "BafangAppPedal")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "BafangRoadPedal"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "BafangOffRoadPedal"; }));
                    }
                    else if (sb.name == "BafangAppThrottle")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "BafangRoadThrottle"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "BafangOffRoadThrottle"; }));
                    }
                    else if (sb.name == "AsiSettings")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "AsiSettingsRoad"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "AsiSettingsOffRoad"; }));
                    }
                    else if (sb.name == "AsiLunaSettings")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "AsiLunaSettingsRoad"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "AsiLunaSettingsOffRoad"; }));
                    }
                    else if (sb.name == "LishuiSettings")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "LishuiSettingsRoad"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "LishuiSettingsOffRoad"; }));
                    }
                    else if (sb.name == "KuntengSettings")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "KuntengRoad"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "KuntengOffRoad"; }));
                    }
                    else if (sb.name == "AssistLevelsMaps")
                    {
                        listOfSelectedSettings.Add(Find(s => { return s.name == "AsssitLevelsMapRoad"; }));
                        listOfSelectedSettings.Add(Find(s => { return s.name == "AsssitLevelsMapOffRoad"; }));
                    }
                    else
                    {
                        // Any other entry, including BafangDisplayReadAll itself or a single road
                        // entry, is added as it is.
                        listOfSelectedSettings.Add(sb);
                    }
                }
            }
            // The copies keep only id, name and value; the result order follows the set's
            // enumeration, not the list order.
            return listOfSelectedSettings.Select(b => { return new SettingBytes(b.id, b.name, b.value); }).ToList();
        }

        /// <summary>
        /// Given an entry that has just been switched on, switches on its sibling entries in the
        /// same Bafang group and switches off the Bafang entries of the other groups, leaving
        /// BafangMotorTorque and BafangMotorVersion alone.
        /// </summary>
        public void UpdateOnSettingEnabled(DisplayedSettingBytes newlyEnabled) // call from the UI or when resetting
        {
            if (_isNewProfile) return; // new setting profiles don't have this problem

            // who else must be turned off
            if (newlyEnabled == null || !newlyEnabled.Applied) return; // not a change
            if (!newlyEnabled.name.Contains("Bafang")) return; // not a setting section that can be turned off
            if (newlyEnabled.name == "BafangMotorTorque" || newlyEnabled.name == "BafangMotorVersion") return; // not selectable (always on)

            List<DisplayedSettingBytes> shouldBeOn = new List<DisplayedSettingBytes>();
            List<DisplayedSettingBytes> shouldBeOff = new List<DisplayedSettingBytes>();
            // Groups are chosen by substring, checked in this order; a Bafang entry that matches
            // none of them, such as BafangRoadBasic, leaves both lists empty and nothing changes.
            if (newlyEnabled.name.Contains("BafangMotor"))
            { // every thing else should change except Motor
                // Motor siblings are not switched on together; only the non-Motor Bafang entries
                // are switched off, including the Display, App, road and off-road entries.
                shouldBeOff.AddRange(this.Where(s => { return s.name != "BafangMotorTorque" && s.name != "BafangMotorVersion" && s.name.Contains("Bafang") && !s.name.Contains("Motor"); }));
            }
            else if (newlyEnabled.name.Contains("BafangDisplay"))
            {
                // For example, enabling BafangDisplayAllPedal switches on BafangDisplayReadAll,
                // BafangDisplayAllBasic and BafangDisplayAllThrottle, while the next query
                // switches off the other motor entries, the app entries and the road and off-road
                // entries.
                shouldBeOn.AddRange(this.Where(s => { return s != newlyEnabled && s.name.Contains("BafangDisplay"); }));
                shouldBeOff.AddRange(this.Where(s => { return s.name != "BafangMotorTorque" && s.name != "BafangMotorVersion" && s.name.Contains("Bafang") && !s.name.Contains("Display"); }));
            }
            else if (newlyEnabled.name.Contains("BafangApp"))
            {
                shouldBeOn.AddRange(this.Where(s => { return s != newlyEnabled && s.name.Contains("BafangApp"); }));
                shouldBeOff.AddRange(this.Where(s => { return s.name != "BafangMotorTorque" && s.name != "BafangMotorVersion" && s.name.Contains("Bafang") && !s.name.Contains("App"); }));
            }

            // Entries are switched on before others are switched off; the two lists never overlap,
            // because one keeps names with the group substring and the other drops them.
            foreach (DisplayedSettingBytes mustBeOn in shouldBeOn)
            {
                mustBeOn.SetAppliedWithoutCascade(true);
            }
            foreach (DisplayedSettingBytes mustBeOff in shouldBeOff)
            {
                mustBeOff.SetAppliedWithoutCascade(false);
            }
        }

        /// <summary>
        /// Switching off any Display or App entry switches off every Display and App entry
        /// together, including the one just turned off; motor, road and off-road entries are left
        /// as they are, and unlike the enable path this also runs for new profiles.
        /// </summary>
        internal void UpdateOnSettingDisabled(DisplayedSettingBytes newlyDisabled)
        {
            if (newlyDisabled == null) return; // no change
            if (newlyDisabled.Applied) return; // no change
            if (!newlyDisabled.name.Contains("BafangDisplay") && !newlyDisabled.name.Contains("BafangApp")) return; // not a setting tab that can be turned off
            // every thing else should change except Motor
            foreach (DisplayedSettingBytes displayed in this.Where(d => { return d.name.Contains("BafangDisplay") || d.name.Contains("BafangApp"); }))
            {
                displayed.SetAppliedWithoutCascade(false);
            }
        }
    }
}
