/*
 * Code-behind that loads the global resource dictionary declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio
{
	public partial class Global : ResourceDictionary
	{
		public Global()
		{
			InitializeComponent();
		}
	}
}
