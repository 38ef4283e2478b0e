/*
 * Maps a GPX 1.1 document onto classes with XmlSerializer: the gpx root holds optional metadata
 * bounds and an array of tracks, each made of segments of track points. FromStream reads a whole
 * stream into this tree. The serialization attributes map properties to the GPX element and
 * attribute names, so renaming a property does not change what is read.
 */
namespace SydeLio.Models
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlRootAttribute("gpx", Namespace="http://www.topografix.com/GPX/1/1", IsNullable=false)]
    public class GPXModel {
        
        [System.Xml.Serialization.XmlElementAttribute("metadata")]
        public GPXMetadata Metadata { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("trk")]
        public GPXTrack[] Tracks { get; set; }

        public static GPXModel FromStream(Stream input)
        {
            var serializer = new XmlSerializer(typeof(GPXModel));
            // DTDs are skipped and no resolver is set, so declarations and external references in
            // the input are not processed.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(input, settings))
            {
                // Malformed XML or a different root element makes Deserialize throw
                // InvalidOperationException.
                var model = (GPXModel)serializer.Deserialize(reader);
                return model;
            }
        }
    }


    public class GPXMetadataBounds {
        
        [System.Xml.Serialization.XmlAttributeAttribute("maxlat")]
        public double MaxLat { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("maxlon")]
        public double MaxLon { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("minlat")]
        public double MinLat { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("minlon")]
        public double MinLon { get; set; }
    }

    public class GPXMetadata {
        
        [System.Xml.Serialization.XmlElementAttribute("bounds")]
        public GPXMetadataBounds Bounds { get; set; }
    }

    public class GPXTrack {
        
        [System.Xml.Serialization.XmlElementAttribute("name")]
        public string Name { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("desc")]
        public string Description { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("trkseg")]
        public GPXTrackSegment[] Segments { get; set; }
    }

    public class GPXTrackSegment {
        
        [System.Xml.Serialization.XmlElementAttribute("trkpt")]
        public GPXTrackPoint[] Points { get; set; }
    }

    public class GPXTrackPoint {
        
        [System.Xml.Serialization.XmlAttributeAttribute("lat")]
        public double Latitude { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("lon")]
        public double Longitude { get; set; }

        /// <summary>
        /// An absent ele element leaves Elevation at 0, so a real 0 cannot be told apart from a
        /// missing value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ele")]
        public double Elevation { get; set; }

        /// <summary>
        /// Kept as the raw text of the time element, not parsed.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("time")]
        public string DateTime { get; set; }
    }
}
