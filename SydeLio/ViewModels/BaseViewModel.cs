namespace SydeLio.ViewModels
{
    public class BaseViewModel : SimpleBaseViewModel
    {
    }
}
