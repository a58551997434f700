/*
 * Starts eye-tracker calibration for the current user. It reads the user's ocular settings from
 * the shared state service and picks either an external Intelligaze calibration or the app's own
 * calibration page.
 */
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using Matrix.View;
using System.Threading.Tasks;

namespace Matrix.Shared.Services
{
    class CalibrationStarter : ICalibrationStarter
    {
        private readonly INavigationService _navigationService;
        private readonly ICurrentStateService _currentStateService;

        public CalibrationStarter(INavigationService navigationService, ICurrentStateService currentStateService)
        {
            _navigationService = navigationService;
            _currentStateService = currentStateService;
        }

        public async Task StartCalibrationAsync(bool isOpenedFromPlayer = false)
        {
            var currentUserSettings = _currentStateService.CurrentUserSettings;

            // All three conditions must hold for the external route; when no settings are loaded
            // (null), the app's own page is used instead.
            if (currentUserSettings != null && currentUserSettings.OcularParameters.SelectedEyeTracker == Enums.EyeTrackers.Intelligaze && currentUserSettings.OcularParameters.UseIntelligazeCalibration)
            {
                await ConsoleLinker.Instance.CalibrateWithIntelligaze();
            }
            else
            {
                // The flag is passed through unchanged to the new page's constructor.
                await _navigationService.NavigateTo<CalibrationPage>(() => new CalibrationPage(isOpenedFromPlayer));
            }
        }
    }
}
