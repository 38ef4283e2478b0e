/*
 * Provides a control with two sliders, one for the road value and one for the off-road value,
 * which share one Min, Max and Step. Each slider move is snapped to a whole number of Steps and
 * written back to ValueRoad or ValueOffRoad. The OnPropertyChanged override then copies every
 * property change into the named labels and sliders from the XAML part. Each label shows its value
 * as a share of Max, scaled by GlobalRoad or GlobalOffRoad and rounded to the nearest half.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DualSliders : StackLayout
    {
        #region Bindable properties

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DualSliders), null, BindingMode.OneWay);
        public static readonly BindableProperty UnitProperty = BindableProperty.Create(nameof(Unit), typeof(string), typeof(DualSliders), null, BindingMode.OneWay);
        /// <summary>
        /// TwoWay, so the snapped value set by the slider handlers flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty ValueRoadProperty = BindableProperty.Create(nameof(ValueRoad), typeof(double), typeof(DualSliders), (double)0.0, BindingMode.TwoWay);
        public static readonly BindableProperty ValueOffRoadProperty = BindableProperty.Create(nameof(ValueOffRoad), typeof(double), typeof(DualSliders), (double)0.0, BindingMode.TwoWay);
        public static readonly BindableProperty GlobalRoadProperty = BindableProperty.Create(nameof(GlobalRoad), typeof(double), typeof(DualSliders), (double)1.0, BindingMode.OneWay);
        public static readonly BindableProperty GlobalOffRoadProperty = BindableProperty.Create(nameof(GlobalOffRoad), typeof(double), typeof(DualSliders), (double)1.0, BindingMode.OneWay);
        public static readonly BindableProperty StepProperty = BindableProperty.Create(nameof(Step), typeof(double), typeof(DualSliders), (double)0, BindingMode.OneWay);
        public static readonly BindableProperty MinProperty = BindableProperty.Create(nameof(Min), typeof(double), typeof(DualSliders), (double)0, BindingMode.OneWay);
        public static readonly BindableProperty MaxProperty = BindableProperty.Create(nameof(Max), typeof(double), typeof(DualSliders), (double)0, BindingMode.OneWay);

        #endregion

        public DualSliders()
        {
            // The sliders and labels used below only exist after InitializeComponent, so the
            // handlers are attached after it.
            InitializeComponent();

            sliderRoad.ValueChanged += OnSliderValueRoadChanged;
            sliderOffRoad.ValueChanged += OnSliderValueOffChanged;
        }

        private string GetValueLabel(double value)
        {
            // Rounds to the nearest 0.5 and prints one decimal, then the Unit: 3.7 gives 3.7 / .5
            // = 7.4, which rounds to 7 and prints "3.5". Math.Round rounds midpoints to even by
            // default, so 3.75 gives 7.5, which rounds to 8 and prints "4.0".
            return $"{(.5 * (Math.Round(value / .5))):F1} {Unit}";
        }

        public string ValueRoadLabel
        {
            get
            {
                // Shows the slider position as a share of Max, scaled by GlobalRoad: with
                // GlobalRoad 200, ValueRoad 30 and Max 60 the label reads "100.0" followed by
                // Unit.
                return GetValueLabel(GlobalRoad * ValueRoad / Max);
            }
        }

        public string ValueOffRoadLabel
        {
            get
            {
                return GetValueLabel(GlobalOffRoad * ValueOffRoad / Max);
            }
        }

        #region Event Handlers
        void OnSliderValueRoadChanged(object sender, ValueChangedEventArgs e)
        {
            // Counts whole Steps in the raw slider value: with Step 5, a raw value of 12.3 gives
            // 2.46 steps, which rounds to 2.
            var newValue = Math.Round(e.NewValue / Step); // Nb Step
            var oldValue = ValueRoad;
            // Setting ValueRoad runs OnPropertyChanged, which moves the slider to the snapped
            // value (10 in the example). That fires ValueChanged once more, but 10 is already a
            // whole number of Steps, so the value stays the same.
            ValueRoad = newValue * Step; 
            Utils.Log.Debug($"Road: newValue {e.NewValue}, Value {ValueRoad}, oldValue {oldValue}, step {Step}, newStep {newValue}");
        }

        void OnSliderValueOffChanged(object sender, ValueChangedEventArgs e)
        {
            // Same snapping as the road handler, applied to the off-road slider.
            var newValue = Math.Round(e.NewValue / Step); // Nb Step
            var oldValue = ValueOffRoad;
            ValueOffRoad = newValue * Step;
            Utils.Log.Debug($"OffRoad: newValue {e.NewValue}, value {ValueOffRoad}, oldValue {oldValue}, step {Step}, newStep {newValue}");
        }
        #endregion

        #region Properties


        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }
        public double ValueRoad
        {
            get { return (double)GetValue(ValueRoadProperty); }
            set { SetValue(ValueRoadProperty, value); }
        }
        public double ValueOffRoad
        {
            get { return (double)GetValue(ValueOffRoadProperty); }
            set { SetValue(ValueOffRoadProperty, value); }
        }
        public double GlobalRoad
        {
            get { return (double)GetValue(GlobalRoadProperty); }
            set { SetValue(GlobalRoadProperty, value); }
        }
        public double GlobalOffRoad
        {
            get { return (double)GetValue(GlobalOffRoadProperty); }
            set { SetValue(GlobalOffRoadProperty, value); }
        }
        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }
        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }


        /// <summary>
        /// BindableObject.SetValue calls this with the property's name when a value changes, so
        /// each branch updates only the child views that depend on that property.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TitleProperty.PropertyName)
            {
                labelTitle.Text = Title;
            }
            else if (propertyName == UnitProperty.PropertyName) 
            {
                // Both labels end with Unit, so both are rebuilt.
                labelRoad.Text = ValueRoadLabel;
                labelOffRoad.Text = ValueOffRoadLabel;
            }
            else if (propertyName == ValueRoadProperty.PropertyName)
            {
                labelRoad.Text = ValueRoadLabel;

                // Keeps the slider in step with a value set from a binding as well as from the
                // slider itself.
                sliderRoad.Value = ValueRoad;
            }
            else if (propertyName == ValueOffRoadProperty.PropertyName)
            {
                labelOffRoad.Text = ValueOffRoadLabel;

                sliderOffRoad.Value = ValueOffRoad;
            }
            else if (propertyName == GlobalRoadProperty.PropertyName)
            {
                // GlobalRoad only scales the label, so the slider is left as it is.
                labelRoad.Text = ValueRoadLabel;
            }
            else if (propertyName == GlobalOffRoadProperty.PropertyName)
            {
                labelOffRoad.Text = ValueOffRoadLabel;
            }
            else if (propertyName == MaxProperty.PropertyName)
            {

                // Max sets the slider range and is also the divisor in both labels, so the labels
                // are refreshed as well.
                sliderRoad.Maximum = Max;
                sliderOffRoad.Maximum = Max;
                labelRoad.Text = ValueRoadLabel;
                labelOffRoad.Text = ValueOffRoadLabel;
            }
            else if (propertyName == MinProperty.PropertyName)
            {
                // Min is only the lower bound of the sliders and takes no part in the label
                // formula.
                sliderRoad.Minimum = Min;
                sliderOffRoad.Minimum = Min;
                labelRoad.Text = ValueRoadLabel;
                labelOffRoad.Text = ValueOffRoadLabel;
            }
        }
        #endregion
    }
}
