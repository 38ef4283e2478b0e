/*
 * Code-behind that loads the color resource dictionary declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio
{
	public partial class Colors : ResourceDictionary
	{
		public Colors()
		{
			InitializeComponent();
		}
	}
}
