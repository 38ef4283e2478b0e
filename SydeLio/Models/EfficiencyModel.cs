/*
 * Holds an efficiency that is either stored directly or, once Distance is positive, computed as
 * Energy divided by Distance converted through UnitsModel.GetDistance.
 */
namespace SydeLio.Models
{
    public class EfficiencyModel
    {
        public double _value;

        public double Value
        {
            get
            {
                var value = _value;
                //use _value for storing units in DB, and Distance/Energy(using always metric units) for "display", 
                if (Distance > 0)
                {
                    // With Distance 0 or less the stored _value is returned instead, as it is
                    // right after construction.
                    value = Energy / UnitsModel.GetDistance(Distance);
                }

                return value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                }
            }
        }

        public double Distance { get; set; }

        public double Energy { get; set; }

        public int DistanceUnit { get; set; }

        public EfficiencyModel(double efficiency)
        {
            Value = efficiency;
        }

        /// <summary>
        /// The literal 0 binds to the int overload, so this sets DistanceUnit to 0 and, through
        /// this(0d), Value to 0.
        /// </summary>
        public EfficiencyModel() : this(0)
        {
        }

        public EfficiencyModel(int distanceUnit) : this(0d)
        {
            DistanceUnit = distanceUnit;
        }
    }
}
