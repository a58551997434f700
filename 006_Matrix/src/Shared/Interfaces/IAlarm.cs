/*
 * Alarm contract whose one method receives an alarm file name.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IAlarm
    {
        void ReproducesAlarm(string fileName);
    }
}
