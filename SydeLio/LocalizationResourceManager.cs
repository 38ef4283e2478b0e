/*
 * Looks up localized strings by key through an indexer. A key with no resource is returned as
 * given, and escaped "\n" sequences in a found string become real line breaks. {WORD} placeholders
 * are then expanded, again and again, from app, device, settings, unit values or other resource
 * keys until a pass changes nothing. SetCulture switches both the thread UI culture and the
 * resource culture, then raises PropertyChanged so anything reading the indexer through the shared
 * Instance refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio
{
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public string this[string text]
        {
            get
            {
                var translation = Languages.AppResources.ResourceManager.GetString(text, Languages.AppResources.Culture);
                // A missing key falls back to the key text itself; the toast only appears when
                // App.isDebugMode is set.
                if (translation == null)
                {
                    Log.Debug("Translation not found: " + text);
                    if (App.isDebugMode)
                    {
                        Util.ToastAlert("Translation: " + text);
                    }

                    return text;
                }

                translation = translation.Replace("\\n", Environment.NewLine);

                bool confident = true;
                // Replacements can themselves hold placeholders, so substitution repeats; an
                // unknown {FOO} is put back as "{FOO}", leaves the string unchanged and ends the
                // loop.
                while (confident && Regex.Match(translation, @"{\w+}").Success)
                {
                    var translation_new = translation;
                    translation = Regex.Replace(translation, @"{\w+}", match =>
                    {
                        // Because \w+ needs at least one word character, every match is at least
                        // three characters long, so this branch is defensive.
                        if (match.Value.Length < 3)
                        {
                            Log.Debug("WARNING: Localization regex somehow matched '" + match.Value + "'");
                            return "###";
                        }

                        // Strips the braces, so "{UNIT_SPEED}" becomes "UNIT_SPEED".
                        string inner = match.Value.Substring(1, match.Value.Length - 2);

                        // Custom keywords go here
                        switch (inner)
                        {
                            case "BRAND_NAME":
                                return AppInfo.Name;
                            case "DEVICE_RUNTIME_PLATFORM":
                                return Device.RuntimePlatform;
                            case "BATT_NUMBER":
                                if (Util.IsBMS)
                                {
                                    return "";
                                }
                                var batt_size_label = new List<string> { Languages.AppResources.First, Languages.AppResources.Second, Languages.AppResources.Third };
                                // BatteryUsed 0, 1 or 2 picks First, Second or Third; 3 or more
                                // falls back to index 0, e.g. 4 gives First.
                                var num_battery_used = MySettings.Default.BatteryUsed >= 3 ? 0 : MySettings.Default.BatteryUsed;
                                return batt_size_label[num_battery_used];
                            case "BUILD_CONFIG_VERSION":
                                return BuildConfig.Version;
                            case "BAFANG_NOMINATION":
                                return "Bafang";
                            case "UNIT_SPEED":
                                return UnitsModel.Speed;
                            case "UNIT_ALTITUDE":
                                return UnitsModel.Altitude;
                            case "UNIT_DISTANCE":
                                return UnitsModel.Distance;
                            case "UNIT_TEMPERATURE":
                                return UnitsModel.Temperature;
                            case "UNIT_EFFICIENCY":
                                return UnitsModel.Efficiency;
                            case "MODES_NOMINATION":
                                return BuildDef.IsRalteVan ? "Eco/Sport" : "Road/OffRoad";
                            default:
                                // Any other word is tried as a resource key in the current
                                // culture; if none exists the placeholder is rebuilt unchanged so
                                // the outer loop sees no progress.
                                return Languages.AppResources.ResourceManager.GetString(inner, Languages.AppResources.Culture) ?? "{" + inner + "}";
                        }
                    });
                    // Comparing against the pre-pass copy detects a pass that replaced nothing,
                    // stopping the loop on unresolvable placeholders.
                    confident = translation_new != translation; // Ensure inf loop doesn't occur
                    if (!confident)
                    {
                        Log.Debug("could not translate: " + text);
                    }
                }

                return translation;
            }
        }

        public void SetCulture(int language)
        {
            // language is an index into AvailableCultures, e.g. 2 selects "es-ES".
            var culture = new System.Globalization.CultureInfo(AvailableCultures[language]);
            Log.Debug("New language selected " + culture.EnglishName);

            // Setting the language is akin to creating a special "PropertyChanged" event
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            // The indexer passes AppResources.Culture explicitly to GetString, so this assignment
            // is what changes the returned translations.
            Languages.AppResources.Culture = culture;
            // This allows the LocExtension to simply update instead of reloading the screen entirely
            Invalidate();
        }

        public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();

        public event PropertyChangedEventHandler PropertyChanged;

        public void Invalidate()
        {
            // A null property name signals that every property, including the indexer, has
            // changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        #region References
        /// <summary>
        /// Order matters because SetCulture receives a position in this list, not a culture name.
        /// </summary>
        public static List<string> AvailableCultures = new List<string>
        {
            "en-US",
            "it-IT",
            "es-ES",
            "de-DE",
        };
        #endregion
    }
}
