/*
 * Holds the message of a loading popup and can step through a list of messages on a timer, showing
 * each once and stopping on the last. InitializeAlternatingMessages shows the first message and
 * starts the loop without awaiting it, and Dispose stops the loop through the shared
 * CancellationTokenSource.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Matrix.Shared.ViewModels.Views
{
    public class LoadingPopupViewModel : BaseViewModel
    {
        public string CurrentMessage
        {
            get => m_currentMessage;
            set
            {
                if (value == m_currentMessage)
                    return;
                m_currentMessage = value;
                OnPropertyChanged(nameof(CurrentMessage));
            }
        }

        private string m_currentMessage = string.Empty;
        private List<string> _alternatingMessages;
        private float _alternatingTimerSeconds;
        private int _currentMessageIndex;

        private CancellationTokenSource _cancellationTokenSource;

        public LoadingPopupViewModel()
        {
        }
        public void InitializeAlternatingMessages(List<string> messages, float timerSeconds)
        {
            // A null or empty list leaves the current message unchanged and starts no loop.
            if (messages == null || messages.Count == 0)
                return;

            _alternatingMessages = messages;
            _alternatingTimerSeconds = timerSeconds;

            if (_alternatingMessages != null && _alternatingMessages.Count > 0)
            {
                CurrentMessage = _alternatingMessages[0];
                StartAlternatingMessagesAsync();
            }

        }

        private async Task StartAlternatingMessagesAsync()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // Example: three messages at 2 seconds show message 0 at once, message 1 after 2
                // seconds and message 2 after 4 seconds. The loop then ends, because index 2 is
                // not below Count - 1.
                while (_currentMessageIndex < _alternatingMessages.Count - 1 && !token.IsCancellationRequested)
                {
                    // Attendere il timer prima di procedere al prossimo messaggio
                    await Task.Delay(System.TimeSpan.FromSeconds(_alternatingTimerSeconds), token);

                    if (!token.IsCancellationRequested)
                    {
                        _currentMessageIndex++;
                        CurrentMessage = _alternatingMessages[_currentMessageIndex];
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Task cancelled, nothing to do
            }
        }

        public override async Task Dispose()
        {
            // Cancel comes before Dispose so that a pending delay sees the cancellation.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            await base.Dispose();
        }
    }

}
