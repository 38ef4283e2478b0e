/*
 * Shows the result of a factory device check: the list of bad replies decides whether the view
 * model reports success and supplies its bad fields, and the button closes the page.
 */
using System;
using System.Collections.Generic;
using SydeLio.ModelsApi;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FactoryResultPage : ContentPage
    {
        public FactoryResultPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty list sets Successful to true; a null list throws on Count.
        /// </summary>
        public FactoryResultPage(List<FactoryDeviceReply> badValues)
        {
            InitializeComponent();

            ((FactoryResultViewModel)BindingContext).Successful = badValues.Count == 0;
            ((FactoryResultViewModel)BindingContext).BadFields = badValues;
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            // Assumes the page was pushed modally.
            Navigation.PopModalAsync();
        }
    }
}
