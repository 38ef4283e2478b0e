/*
 * A GraphHopper route exposed through ICoordinatePath: it forwards the decoded coordinates, totals
 * the instruction distances, and can compute a padded map viewport in spherical-mercator units for
 * any slice of points.
 */
using System;
using System.Linq;
using SydeLio.Services;
using Mapsui;
using Mapsui.Projections;
using Newtonsoft.Json;

namespace SydeLio.ModelsGraphHopper
{
    public class GraphHopperPath : ICoordinatePath
    {
        [JsonProperty("instructions")]
        public GraphHopperInstruction[] Instructions { get; set; }

        [JsonProperty("points")]
        public GraphHopperPoints Points { get; set; }

        public double[][] Coordinates => Points.Coordinates;

        public double TotalDistance => Instructions.Sum(i => i.Distance); // meters

        public ICoordinatePath.PathSource Source => ICoordinatePath.PathSource.GraphHopper;

        /// <summary>
        /// start is inclusive and end is exclusive; a negative start means 0 and a negative end
        /// means the last point. The slice must contain at least one point. Coordinates are [lon,
        /// lat] pairs.
        /// </summary>
        public MRect GetBoundingBox(int start, int end)
        {
            MRect bbox = null;
            if (start < 0)
            {
                start = 0;
            }
            if (end < 0)
            {
                end = this.Coordinates.Length;
            }
            for (int i = start; i < end; i++)
            {
                double[] doubles = this.Coordinates[i];
                if (bbox == null)
                {
                    // The first point seeds the box; joining that same point again right after
                    // leaves it unchanged.
                    bbox = new MRect(doubles[0], doubles[1], doubles[0], doubles[1]);
                }
                bbox = bbox.Join(new MRect(doubles[0], doubles[1], doubles[0], doubles[1]));
            }
            // The box grows by 20% of its longer side. For example, a box 0.5° wide and 0.2° high
            // grows by 0.1° before it is projected.
            double widgth = Math.Max(bbox.Width, bbox.Height);
            bbox = bbox.Grow(widgth * 0.2);

            var bboxMin = SphericalMercator.FromLonLat(bbox.MinX, bbox.MinY);
            var bboxMax = SphericalMercator.FromLonLat(bbox.MaxX, bbox.MaxY);
            return new MRect(bboxMin.Item1, bboxMin.Item2, bboxMax.Item1, bboxMax.Item2);
        }
    }
}
