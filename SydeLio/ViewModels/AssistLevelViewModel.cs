namespace SydeLio.ViewModels
{
    public class AssistLevelViewModel : SimpleBaseViewModel
    {
        private string _current;
        private string _speed;

        public string Current
        {
            get => _current;
            set => SetProperty(ref _current, value);
        }

        public string Speed
        {
            get => _speed;
            set => SetProperty(ref _speed, value);
        }
    }
}
