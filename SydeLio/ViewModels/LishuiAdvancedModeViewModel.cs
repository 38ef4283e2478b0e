/*
 * Holds two editable rows of eleven numbers, Current and Speed, and packs them into a 22-byte
 * frame. Each number is wrapped in MyDouble so a single cell can notify its binding when edited.
 */
using SydeLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SydeLio.ViewModels
{
    public class LishuiAdvancedModeViewModel : SimpleBaseViewModel
    {
        public class MyDouble : SimpleBaseViewModel
        {
            private double _Value;
            public double Value { get => _Value; set => SetProperty(ref _Value, value); }

        }

        public ObservableCollection<MyDouble> Current { get; set; }

        public ObservableCollection<MyDouble> Speed { get; set; }


        public double global = 30;

        public LishuiAdvancedModeViewModel()
        {
            var current = new List<double>() { 0.0, 10.0, 20.0, 30.0, 40.0, 50.0, 60.0, 70.0, 80.0, 90.0, 20.0 };
            var speed = new List<double>() { 0.0, 10.0, 20.0, 30.0, 40.0, 50.0, 60.0, 70.0, 80.0, 90.0, 255.0 };
            Current = GetObservable(current);
            Speed = GetObservable(speed);
        }

        public double Global
        {
            get => global;
            set
            {
                SetProperty(ref global, value);
                // Each set is logged, even when the value is unchanged.
                Log.Debug($"GlobalRoad {value}");
            }
        }

        private ObservableCollection<MyDouble> GetObservable(IList<double> dataList = null)
        {
            ObservableCollection<MyDouble> list = new ObservableCollection<MyDouble>();
            // DataFrame indexes eleven items, so both collections must be built from lists of
            // exactly 11 values; any other length, or null, yields an empty collection.
            for (var i = 0; i < 11; i++)
            {
                if (dataList != null && dataList.Count == 11)
                {
                    list.Add(new MyDouble() { Value = dataList[i] });
                }
            }

            return list;
        }

        public byte[] DataFrame
        {
            get
            {
                // Layout: Current[0..10] goes to bytes 0..10 and Speed[0..10] to bytes 11..21. The
                // loop covers the first ten of each row, and the two lines after it write the
                // eleventh.
                var data = new byte[11*2];
                var n = 10;
                for (int i = 0; i < n; i++)
                {
                    // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    data[i] = (byte)Math.Round(Current[i].Value);
                    data[n + i + 1] = (byte)Math.Round(Speed[i].Value);
                }
                data[n] = (byte)Math.Round(Current[n].Value);
                data[2 * n + 1] = (byte)Math.Round(Speed[n].Value);
                return data;
            }

        }
    }
}
