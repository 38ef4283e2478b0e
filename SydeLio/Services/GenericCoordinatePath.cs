/*
 * Loads a trip's stored points as [longitude, latitude, altitude] arrays and derives two things
 * from them: a path length, computed once and then cached, and a map extent in spherical Mercator
 * units with padding around it.
 */
using Mapsui;
using Mapsui.Projections;
using System;
using System.Numerics;
using SydeLio.Utils;

namespace SydeLio.Services
{
	public class GenericCoordinatePath : ICoordinatePath
	{
		public ICoordinatePath.PathSource Source { get => ICoordinatePath.PathSource.Generic; }
		public double[][] Coordinates { get; set; }
		/// <summary>
		/// A negative value means the length has not been computed yet; the first read of
		/// TotalDistance fills it in.
		/// </summary>
		private double _totalDistance = -1;

		public GenericCoordinatePath(int? id)
		{
			var coords = App.DB_Trips.GetAllTripDetails(id);
			Coordinates = new double[coords.Count][];
			for (int i = 0; i < coords.Count; i++)
			{
				Coordinates[i] = new[] { (double)coords[i].Longitude, (double)coords[i].Latitude, coords[i].Altitude }; ;
			}
		}
		public double TotalDistance
		{
			get
			{
				if (_totalDistance < 0)
				{
					_totalDistance = 0;
					// Sums the distances between consecutive points, so a path with one point or
					// none has length 0.
					for (int i = 0; i < Coordinates.Length - 1; i++)
					{
						_totalDistance += Util.DistanceBetweenLonLatPoints(
							new Vector2((float)Coordinates[i][0], (float)Coordinates[i][1]),
							new Vector2((float)Coordinates[i + 1][0], (float)Coordinates[i + 1][1]));
					}
				}

				return _totalDistance;
			}
		}
		public MRect GetBoundingBox(int start, int end)
		{
			MRect x = null;
			// A negative start covers the whole path: the end passed in is replaced by the point
			// count.
			if (start < 0)
			{
				start = 0;
				end = Coordinates.Length;
			}
			for (int i = start; i < end; i++)
			{
				var coord = Coordinates[i];
				if (x == null)
				{
					x = new MRect(coord[0], coord[1], coord[0], coord[1]);
				}
				x = x.Join(new MRect(coord[0], coord[1], coord[0], coord[1]));
				
			}
			// Pads each side by 20% of the larger dimension in degrees, before projecting. For
			// example, a box 0.01 wide and 0.004 high grows by 0.002.
			var dist = Math.Max(x.Width, x.Height);
			x = x.Grow(dist * .20);
			var min = SphericalMercator.FromLonLat(x.MinX, x.MinY);
			var max = SphericalMercator.FromLonLat(x.MaxX, x.MaxY);
			return new MRect(min.x, min.y, max.x, max.y);
		}

	}
}
