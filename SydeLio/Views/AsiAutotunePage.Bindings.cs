using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SydeLio.ViewModels;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsiAutotunePage : ContentPage
    {

        /// <summary>
        /// All bindings for this page are wired here in code. The view model gets the page's Navigation,
        /// and the Expander, Entry and Button states follow its properties by name.
        /// </summary>
        public AsiAutotunePage()
        {
            // InitializeComponent must run first. It assigns the named controls used below, and
            // until then they are null, so any SetBinding call before it would throw.
            InitializeComponent();

            // Bind the ViewModel to the View.
            BindingContext = new AsiAutotuneViewModel(Navigation);


            // Bind the IsExpanded property of the Expander control.
            expUnconfirmedData.SetBinding(Expander.IsExpandedProperty, "IsWarningPageEnabled", BindingMode.OneWay);

            // Bind the IsExpanded property of the Expander control.
            expConfirmedData.SetBinding(Expander.IsExpandedProperty, "IsStaticTestPageEnabled", BindingMode.OneWay);

            // Bind the Text property of the Entry control.
            entRatedMotorCurrentValue.SetBinding(Entry.TextProperty, "RatedMotorCurrent", BindingMode.TwoWay);

            // Bind the Text property of the Entry control.
            entMotorPolePairsValue.SetBinding(Entry.TextProperty, "MotorPolePairs", BindingMode.TwoWay);

            // Bind the Text property of the Entry control.
            entGearRatioValue.SetBinding(Entry.TextProperty, "GearRatio", BindingMode.TwoWay);

            // Bind the Text property of the Entry control.
            entAutotuneRatedRPM_value.SetBinding(Entry.TextProperty, "AutotuneRatedRPM", BindingMode.OneWay);

            // Bind the Text property of the Entry control.
            entRatedRPM_value.SetBinding(Entry.TextProperty, "RatedMotorRPM", BindingMode.TwoWay);

            // Bind the Text property of the Entry control.
            entAutotuneRsValue.SetBinding(Entry.TextProperty, "AutotuneRs", BindingMode.OneWay);

            // Bind the Text property of the Entry control.
            entMotorRsValue.SetBinding(Entry.TextProperty, "MotorRs", BindingMode.TwoWay);

            // Bind the Text property of the Entry control.
            entAutotuneLsValue.SetBinding(Entry.TextProperty, "AutotuneLs", BindingMode.OneWay);

            // Bind the Text property of the Entry control.
            entMotorLsValue.SetBinding(Entry.TextProperty, "MotorLs", BindingMode.TwoWay);

            // Bind the Command property of the Button control.
            btnCopyStatic_autotune.SetBinding(Button.CommandProperty, "CopyStaticAutotune");

            // Bind the IsEnabled property of the Button control.
            btnNextPartial.SetBinding(Button.IsEnabledProperty, "IsNextEnabled", BindingMode.TwoWay);

            // Bind the Command property of the Button control.
            btnStaticTestStart.SetBinding(Button.CommandProperty, "StartStaticTest");

            // Bind the IsEnabled property of the Button control.
            btnStaticTestStart.SetBinding(Button.IsEnabledProperty, "IsStartTestButtonEnabled", BindingMode.TwoWay);

            // Bind the Command property of the Button control.
            btnStaticTestStop.SetBinding(Button.CommandProperty, "StopStaticTest");

            // Bind the IsEnabled property of the Button control.
            btnStaticTestStop.SetBinding(Button.IsEnabledProperty, "IsStopTestButtonEnabled");

            // Bind the IsExpanded property of the Expander control.
            expSpinningTest.SetBinding(Expander.IsExpandedProperty, "IsSpinningTestPageEnabled", BindingMode.OneWay);

            // Bind the IsToggled property of the Switch control.
            mswFlipDirecton_result.SetBinding(Switch.IsToggledProperty, "FlipMotorSpinDirection", BindingMode.TwoWay);

            // Bind the Text properties of the hall sensor Entry controls.
            entHall0ForAutotune.SetBinding(Entry.TextProperty, "AutotuneHall[0]", BindingMode.TwoWay);
            // Each hall position has a measured and a motor entry bound to the same index. Unlike
            // the measured Rs and Ls, which are OneWay, both hall columns are TwoWay, so edits in
            // either column write back into the element at that index.
            entHall0FromMotor.SetBinding(Entry.TextProperty, "MotorHall[0]", BindingMode.TwoWay);
            entHall1ForAutotune.SetBinding(Entry.TextProperty, "AutotuneHall[1]", BindingMode.TwoWay);
            entHall1FromMotor.SetBinding(Entry.TextProperty, "MotorHall[1]", BindingMode.TwoWay);
            entHall2ForAutotune.SetBinding(Entry.TextProperty, "AutotuneHall[2]", BindingMode.TwoWay);
            entHall2FromMotor.SetBinding(Entry.TextProperty, "MotorHall[2]", BindingMode.TwoWay);
            entHall3ForAutotune.SetBinding(Entry.TextProperty, "AutotuneHall[3]", BindingMode.TwoWay);
            entHall3FromMotor.SetBinding(Entry.TextProperty, "MotorHall[3]", BindingMode.TwoWay);
            entHall4ForAutotune.SetBinding(Entry.TextProperty, "AutotuneHall[4]", BindingMode.TwoWay);
            entHall4FromMotor.SetBinding(Entry.TextProperty, "MotorHall[4]", BindingMode.TwoWay);
            entHall5ForAutotune.SetBinding(Entry.TextProperty, "AutotuneHall[5]", BindingMode.TwoWay);
            entHall5FromMotor.SetBinding(Entry.TextProperty, "MotorHall[5]", BindingMode.TwoWay);
            entHall6ForAutotune.SetBinding(Entry.TextProperty, "AutotuneHall[6]", BindingMode.TwoWay);
            // Indexes run from 0 to 6, so AutotuneHall and MotorHall must each expose an indexer
            // that accepts at least seven positions. A path string that does not resolve does not
            // fail at compile time.
            entHall6FromMotor.SetBinding(Entry.TextProperty, "MotorHall[6]", BindingMode.TwoWay);
        }
    }
}
