/*
 * Wraps an Ollama server connection for one named model. The constructor creates a client and a
 * chat session, seeding an optional system message first. Callers can check whether the model is
 * installed, list installed models, pull a model while an optional popup shows progress and lets
 * the user abort, and stream a reply to a query. Downloads share the cancellationTokenSource field
 * with the abort handler, which cancels whichever download last created it. A static helper
 * animates a dots string until it is cancelled, and disposing releases the client.
 */
using Autofac;
using FFImageLoading;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels.Views;
using OllamaSharp;
using OllamaSharp.Models;
using OllamaSharp.Models.Chat;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms.Internals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Matrix.Shared.Utility.ArtificialIntelligence
{
    public class OllamaModelHandler : IDisposable
    {
        private readonly Uri _ollamaUri;
        private readonly string _model;
        private OllamaApiClient _client;
        private Chat _chat;
        private bool stopped = false;
        private System.Threading.CancellationTokenSource cancellationTokenSource;

        public OllamaModelHandler(Uri ollamaUri, string model, string systemPrompt)
        {
            _ollamaUri = ollamaUri;
            _model = model;
            InitializeClientAndChat(systemPrompt);
        }

        private void InitializeClientAndChat(string systemPrompt)
        {
            _client = new OllamaApiClient(_ollamaUri)
            {
                SelectedModel = _model
            };
            _chat = new Chat(_client);
            
            if(!string.IsNullOrWhiteSpace(systemPrompt))
            {
                // Added before any query, so it leads the chat's message history.
                _chat.Messages.Add(new OllamaSharp.Models.Chat.Message(ChatRole.System, systemPrompt));
            }
        }

        public async Task<bool> IsModelPresentAsync()
        {
            try
            {
                var models = await _client.ListLocalModelsAsync();
                // Substring match that ignores case, so a model named "llama3" also matches an
                // installed "llama3:latest".
                return models.Any(m => m.Name.Contains(_model, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<List<string>> GetAllDownloadedModels()
        {
            var list = await _client.ListLocalModelsAsync();
            List<string> result = new List<string>();
            // Keeps only the names, in the order the server lists them.
            list.ForEach(x => result.Add(x.Name));
            return result;
        }

        public async Task<bool> DownloadModelAsync(string modelToDownload, bool showDownloadProgress)
        {
            // The whole download runs on a thread-pool thread, with UI work marshalled back to the
            // main thread. Returns false when pulling throws, including when the user aborts.
            return await Task.Run(async () =>
            {
                // Replaced on each call, so the abort handler cancels the most recent download.
                cancellationTokenSource = new System.Threading.CancellationTokenSource();

                bool downloadSuccessful = true;
                ProgressBarPopupViewModel progressViewModel = null;
                INavigationService navigationService = null;

                if (showDownloadProgress)
                {
                    progressViewModel = new ProgressBarPopupViewModel(true);

                    progressViewModel.ProcessAborted += ProgressViewModel_ProcessAborted;

                    progressViewModel.CurrentTaskName = modelToDownload;

                    // The popup is resolved and shown on the main thread, and this is awaited
                    // before pulling begins.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        navigationService = App.Container.Resolve<INavigationService>();
                        await navigationService.ShowRGPopupAsync("Matrix.View.Popup.ProgressBarPopup", progressViewModel);
                    });
                }

                try
                {
                    await foreach (var status in _client.PullModelAsync(modelToDownload, cancellationTokenSource.Token))
                    {
                        string downloadInfo = status.Status;
                        if (showDownloadProgress)
                        {
                            if (progressViewModel != null)
                            {
                                progressViewModel.CurrentItemName = status.Status;
                                // Percent is divided by 100 to give a fraction, e.g. 42.5 becomes
                                // 0.425.
                                progressViewModel.ProgressValue = (float)status.Percent / 100f;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An aborted pull throws here as well, so it also reports failure.
                    if (progressViewModel != null)
                        progressViewModel.ProcessAborted -= ProgressViewModel_ProcessAborted;
                    Console.WriteLine("Error downloading model: " + ex.Message);
                    downloadSuccessful = false;
                }

                // The popup is closed whether or not the pull succeeded; navigationService is set
                // only when a popup was shown.
                if (showDownloadProgress && (navigationService != null))
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await navigationService.PopRGPopupAsync();
                    });
                }

                if (progressViewModel != null)
                    progressViewModel.ProcessAborted -= ProgressViewModel_ProcessAborted;

                return downloadSuccessful;
            });
        }

        private void ProgressViewModel_ProcessAborted(object sender, EventArgs e)
        {
            // Cancels the token passed to PullModelAsync by the current download.
            cancellationTokenSource.Cancel();
        }

        private async Task EnsureModelIsPresentAsync()
        {
            bool isPresent = await IsModelPresentAsync();
            if (!isPresent)
            {
                // Downloads with the progress popup shown; the returned success flag is discarded
                // here.
                await DownloadModelAsync(_model, true);
            }
        }
        public static Task ShowDotsAsync(Action<string> updateAction, System.Threading.CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                int dotCounter = 0;
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Cycles through 1 to 5 dots: counter 0 gives one dot, 4 gives five, and 5
                    // wraps back to one.
                    string dots = new string('.', dotCounter % 5 + 1);
                    updateAction?.Invoke(dots);
                    dotCounter++;

                    try
                    {
                        // Passing the token ends the delay as soon as cancellation is requested,
                        // instead of waiting out the 500 ms.
                        await Task.Delay(500, cancellationToken);
                    }
                    catch (TaskCanceledException exception)
                    {
                        break; // Task was cancelled, exit the loop
                    }
                }
            }, cancellationToken);
        }
        public async IAsyncEnumerable<string> QueryAsync(string query)
        {
            // Each yielded string is one streamed chunk of the reply, passed on as the server
            // sends it.
            var stream = _chat.SendAsync(query);
            await foreach (var word in stream)
            {
                yield return word;
            }
        }


        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
