/*
 * Plays an alarm sound from a file under the app's local folder. The path is split on backslashes
 * into a folder part and a file name, both resolved relative to the local folder, and one player
 * held by the instance plays the file.
 */
using Matrix.Shared.Interfaces;
using System;
using Windows.Media.Playback;
using Windows.Storage;

namespace Matrix.UWP
{
    public class Alarm_UWP : IAlarm
    {
        private MediaPlayer mediaPlayer { get; set; }
        public Alarm_UWP()
        {
            mediaPlayer = mediaPlayer ?? new MediaPlayer();
        }
        /// <summary>
        /// Callers cannot await this; if the folder or file cannot be resolved, the exception is
        /// caught and nothing plays.
        /// </summary>
        public async void ReproducesAlarm(string filePath)
        {
            try
            {
                if (!String.IsNullOrEmpty(filePath))
                {
                    string[] route = filePath.Split('\\');
                    string path = string.Empty;
                    // Joins every segment but the last, so "Sounds\alarm.mp3" gives folder
                    // "Sounds" and file "alarm.mp3", while "alarm.mp3" alone leaves an empty
                    // folder path.
                    for (int i = 0; i < route.Length - 1; i++)
                    {
                        if (i == 0)
                            path += route[i];
                        else
                            path += @"\" + route[i];
                    }
                    StorageFolder folder = path.Length == 0 ? ApplicationData.Current.LocalFolder : await ApplicationData.Current.LocalFolder.GetFolderAsync(path);
                    StorageFile file = await folder.GetFileAsync(route[route.Length - 1]);

                    mediaPlayer.Source = Windows.Media.Core.MediaSource.CreateFromStorageFile(file);
                    mediaPlayer.Play();
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
