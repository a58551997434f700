/*
 * Declares an asynchronous calibration start, with a flag that defaults to false for a start
 * opened from the player.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services;

public interface ICalibrationStarter
{
    Task StartCalibrationAsync(bool isOpenedFromPlayer = false);
}
