/*
 * Calibration contract with a single method that starts calibration.
 */
namespace Matrix.Shared.Interfaces
{
    public interface ICalibration
    {
        void StartCalibration();
    }
}
