/*
 * Backs a status popup whose close button sits 20 units below the window given to the constructor.
 * Closing first hides the status window through ConsoleLinker, then pops the top popup through the
 * navigation service resolved from the container.
 */
using Autofac;
using Matrix.Shared.Utility;
using Matrix.Shared.Interfaces.Services;

namespace Matrix.Shared.ViewModels.Views
{
    public class IntelligazeStatusPopupViewModel : BaseViewModel
    {
        int _buttonTopMargin;
        public int ButtonTopMargin
        {
            get => _buttonTopMargin;
            set
            {
                if (_buttonTopMargin == value)
                    return;
                _buttonTopMargin = value;
                OnPropertyChanged(nameof(ButtonTopMargin));
            }
        }

        public System.Windows.Input.ICommand CloseCommand { get; set; }


        public IntelligazeStatusPopupViewModel(int windowPosY, int windowHeight)
        {
            // Example: windowPosY 100 and windowHeight 300 give a top margin of 420.
            ButtonTopMargin = windowPosY + windowHeight + 20;
            CloseCommand = new Command((a) => { ClosePopup(); }, null);
        }

        async void ClosePopup()
        {
            ConsoleLinker.Instance.HideIntelligazeStatusWindow();
            var service = App.Container.Resolve<INavigationService>();
            await service.PopRGPopupAsync();
        }
    }
}
