/*
 * Base for settings view models: supplies PropertyChanged and a helper that fetches the platform
 * text-to-speech service from the Xamarin.Forms DependencyService.
 */
using System.Net.Mail;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MailKit.Net.Imap;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;

namespace Matrix.Shared.ViewModels
{
    public class BaseUserSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Looked up through DependencyService on every access and not cached here.
        /// </summary>
        protected static ITextToSpeech CurrentTts
        {
            get { return DependencyService.Get<ITextToSpeech>(); }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
