/*
 * A Grid subclass whose layout comes entirely from its paired XAML.
 */
using Xamarin.Forms;

namespace SydeLio.Controls
{
    public partial class AssistLevelsMapHeader : Grid
    {
        public AssistLevelsMapHeader()
        {
			// Loads the children declared in XAML; without this call the grid stays empty.
			InitializeComponent();
        }
    }
}
