/*
 * Reads saved controller parameter settings from XML and annotates them with metadata from an ASI
 * object dictionary embedded in the shared assembly. The dictionary is parsed lazily on the first
 * lookup and cached by address for all later calls. Each GetSettings overload turns its input into
 * an XmlDocument and hands it to the XmlDocument overload. That overload pairs each saved address
 * and value with its dictionary entry, or with a placeholder when the address is unknown.
 */
using System.Xml;
using System.IO;
using System.Collections.Generic;
using SydeLio.Utils;
using SydeLio.Models;
using SydeLio.Utils.FileHandlers;
using System;
using System.Linq;

namespace SydeLio.Parsers
{
    public static class AsiSettingsXmlParser
    {
        static string _dictFilePath = "Assets.ASIObjectDictionary_6026.xml";
        static Dictionary<ushort, AsiParameterModel> _paramDict;
        /// <summary>
        /// The dictionary loads on first access and is cached after that. Two entries with the same
        /// Address make ToDictionary throw.
        /// </summary>
        private static Dictionary<ushort, AsiParameterModel> ParamDict
        {
            get
            {
                if (_paramDict == null)
                {
                    _paramDict = LoadObjectDictionary(_dictFilePath)
                        .ToDictionary(key => key.Address, param => param);

                }
                return _paramDict;
            }
        }

        public static IList<AsiParameterModel> GetSettings(string filePath)
        {
            return GetSettings(FileHandler.GetXml(filePath));
        }

        public static IList<AsiParameterModel> GetSettings(Stream stream)
        {
            return GetSettings(FileHandler.GetXml(stream));
        }

        /// <summary>
        /// Any parse failure, for example a missing Address or Value element, discards the whole
        /// result and returns null rather than a partial list.
        /// </summary>
        public static IList<AsiParameterModel> GetSettings(XmlDocument xmlDoc)
        {
            IList<AsiParameterModel> ret = new List<AsiParameterModel>();
            try
            {
                var mainNode = xmlDoc.SelectSingleNode("//ArrayOfSerializableParameter");
                foreach (XmlNode node in mainNode.ChildNodes)
                {
                    var settings = new AsiParameterModel()
                    {
                        Name = "Unknown param",
                        Address = ushort.Parse(node["Address"].InnerText),
                    };
                    
                    // For a known address, a new model is built from the dictionary entry. The
                    // Value assigned below therefore lands on that new object, not on the cached
                    // entry. For an unknown address, only the placeholder name and the address are
                    // kept.
                    if (ParamDict?.TryGetValue(settings.Address, out var param) ?? false)
                    {
                        settings = new AsiParameterModel(param);
                    }
                    
                    // Value is a signed 16-bit number. Text outside -32768..32767 throws and leads
                    // to the null return.
                    settings.Value = short.Parse(node["Value"].InnerText);
                    ret.Add(settings);
                }
            }
            catch (Exception e)
            {
                Log.Debug("Error LoadObjectDictionary: \n" + e.Message + " " + e.StackTrace + " " + e);
                return null;
            }
            return ret;
        }

        /// <summary>
        /// A missing resource or invalid XML returns null, and so does any single malformed
        /// parameter node, which rejects the whole dictionary.
        /// </summary>
        static IList<AsiParameterModel> LoadObjectDictionary(string filePath)
        {
            var stream = FileHandler.GetStreamFromSharedAssembly(filePath);
            if (stream == null)
            {
                Log.Debug("Failed to load stream: " + filePath);
                return null;
            }

            var xmlDoc = FileHandler.GetXml(stream);
            if (xmlDoc == null)
            {
                Log.Debug(filePath + " is not a valid XML file.");
                return null;
            }

            var ret = new List<AsiParameterModel>();
            var objects = xmlDoc.SelectSingleNode("//InternalAppEntity/Parameters");
            foreach (XmlNode node in objects.ChildNodes)
            {
                try
                {
                    // Address, Read, Write and Name are required. AccessLevel is required too,
                    // because int.Parse throws on null. BitField and Enums become empty arrays
                    // when the element is absent or has no string children.
                    var objDict = new AsiParameterModel
                    {
                        AccessLevel = int.Parse(node["AccessLevel"]?.InnerText),
                        Address = ushort.Parse(node["Address"].InnerText),
                        CanRead = bool.Parse(node["Read"].InnerText),
                        CanWrite = bool.Parse(node["Write"].InnerText),
                        Name = node["Name"].InnerText,
                        Description = node["Description"]?.InnerText ?? "",
                        Unit = node["Units"]?.InnerText ?? "",
                        BitField = node["BitField"]?.SelectNodes("string") is { Count: > 0 } bitFieldNodes
                            ? bitFieldNodes.Cast<XmlNode>().Select(n => n.InnerText).ToArray()
                            : Array.Empty<string>(),
                        Enums = node["Enumerations"]?.SelectNodes("string") is { Count: > 0 } enumerationNodes
                            ? enumerationNodes.Cast<XmlNode>().Select(n => n.InnerText).ToArray()
                            : Array.Empty<string>()
                    };
                    
                    // The Scale element must exist. Its text is parsed with the invariant culture,
                    // so "0.1" reads the same on every device locale. If the text cannot be
                    // parsed, Scale keeps whatever value the model starts with.
                    if (float.TryParse(node["Scale"].InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float scale))
                    {
                        objDict.Scale = scale;
                    }

                    ret.Add(objDict);
                }
                catch (Exception e)
                {
                    Log.Debug($"Error LoadObjectDictionary: {node.OuterXml}\n{e.Message} {e.StackTrace} {e}");
                    return null;
                }
            }

            return ret;
        }
    }
}
