/*
 * Builds a voice setup view in code: an info header, then a scrolling stack with a login option
 * bound to DisplayVoiceForPurposeLoginViewCommand and two trial voice cards, Pino and Desiree.
 * Both cards share one layout and one stop handler. Each card has play and stop buttons, a trial
 * button, a days-left bar and a trial-ended label bound to that voice's properties. The bar's -20
 * margins cancel the card's 20 padding, so the bar reaches the card's edges.
 */
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Helpers;
using Matrix.View.Controls;

namespace Matrix.View.Popup.Settings.Views.Audio.Components
{
    [XamlFilePath(@"View\Popup\Settings\Views\Audio\Components\VoiceForPurposeStartingView.xaml")]
    public partial class VoiceForPurposeStartingView : ContentView {
        /// <summary>
        /// The "TrialVoiceButton" style must be added to Resources before either voice card looks
        /// it up.
        /// </summary>
        private void InitializeComponent()
        {
            var trialVoiceButtonStyle = new Style(typeof(ReactiveLayout))
            {
                BasedOn = (Style)LookupResource("ReactiveSecondaryHorizontalButton")
            };
            trialVoiceButtonStyle.Setters.Add(new Setter { Property = ReactiveLayout.TextProperty, Value = TranslateKey("UseThisVoice") });
            trialVoiceButtonStyle.Setters.Add(new Setter { Property = HeightRequestProperty, Value = 40d });
            trialVoiceButtonStyle.Setters.Add(new Setter { Property = ReactiveLayout.BorderRadiusProperty, Value = 20f });
            trialVoiceButtonStyle.Setters.Add(new Setter { Property = ReactiveLayout.BorderWidthProperty, Value = new Thickness(1d) });
            trialVoiceButtonStyle.Setters.Add(new Setter { Property = ReactiveLayout.BorderColorProperty, Value = Color.Blue });
            trialVoiceButtonStyle.Setters.Add(new Setter { Property = ReactiveLayout.TextColorProperty, Value = Color.Blue });
            trialVoiceButtonStyle.Setters.Add(new Setter { Property = ReactiveLayout.FontSizeProperty, Value = LookupResource("MediumFontSize") });
            Resources.Add("TrialVoiceButton", trialVoiceButtonStyle);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                RowSpacing = 40d
            };

            // Library info header
            var infoView = new InfoView
            {
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(infoView, 0);
            var libraryInfoLabel = new Label
            {
                Text = (string)TranslateKey("VoiceForPurposeLibraryInfo"),
                Style = (Style)LookupResource("InfoText"),
                HorizontalOptions = LayoutOptions.Center
            };
            infoView.Children.Add(libraryInfoLabel);
            rootGrid.Children.Add(infoView);

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);

            var mainStack = new StackLayout
            {
                Spacing = 40d,
                Padding = new Thickness(20d),
                VerticalOptions = LayoutOptions.Center
            };

            // Login option
            var loginStack = new StackLayout
            {
                Spacing = 10d,
                HorizontalOptions = LayoutOptions.Center
            };
            loginStack.Children.Add(new Label
            {
                Text = (string)TranslateKey("VoiceForPurposeLoginOptionTitle"),
                Style = (Style)LookupResource("HeaderText"),
                HorizontalOptions = LayoutOptions.Center
            });

            var enterCredentialsButton = new ReactiveLayout
            {
                Text = (string)TranslateKey("EnterCredentials"),
                Style = (Style)LookupResource("ReactiveBasicHorizontalButton"),
                HeightRequest = 50d,
                WidthRequest = 250d,
                HorizontalOptions = LayoutOptions.Center
            };
            enterCredentialsButton.SetValue(ReactiveLayout.BorderRadiusProperty, 25f);
            enterCredentialsButton.SetBinding(ReactiveLayout.TapCommandProperty, "DisplayVoiceForPurposeLoginViewCommand");
            loginStack.Children.Add(enterCredentialsButton);

            var credentialsQuestionStack = new StackLayout
            {
                Spacing = 5d,
                HorizontalOptions = LayoutOptions.Center
            };
            credentialsQuestionStack.Children.Add(new Label
            {
                Text = (string)TranslateKey("NoLoginCredentialQuestion"),
                Style = (Style)LookupResource("Text"),
                FontSize = (double)LookupResource("SmallFontSize"),
                HorizontalOptions = LayoutOptions.Center
            });
            var getCredentialsLinkLabel = new Label
            {
                Text = (string)TranslateKey("GetVoiceForPurposeLoginCredentialsLinkText"),
                Style = (Style)LookupResource("TextLink"),
                FontSize = (double)LookupResource("SmallFontSize"),
                HorizontalOptions = LayoutOptions.Center
            };
            var getCredentialsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            getCredentialsTap.Tapped += GetVoiceForPurposeVoice_Tapped;
            getCredentialsLinkLabel.GestureRecognizers.Add(getCredentialsTap);
            credentialsQuestionStack.Children.Add(getCredentialsLinkLabel);
            loginStack.Children.Add(credentialsQuestionStack);
            mainStack.Children.Add(loginStack);

            // Trial option
            var trialStack = new StackLayout
            {
                Spacing = 10d,
                HorizontalOptions = LayoutOptions.Center
            };
            trialStack.Children.Add(new Label
            {
                Text = (string)TranslateKey("VoiceForPurposeTrialOptionTitle"),
                Style = (Style)LookupResource("HeaderText"),
                HorizontalOptions = LayoutOptions.Center
            });

            var voicesStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 40d,
                HorizontalOptions = LayoutOptions.Center
            };

            // Pino voice card
            var pinoFrame = new Frame
            {
                BorderColor = Color.LightGray,
                CornerRadius = 10f,
                Padding = new Thickness(20d),
                WidthRequest = 200d
            };
            var pinoStack = new StackLayout { Spacing = 20d };

            var pinoHeaderStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };
            var pinoAvatarFrame = new Frame
            {
                HeightRequest = 40d,
                WidthRequest = 40d,
                CornerRadius = 40f,
                BackgroundColor = Color.LightGray,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Content = new Image { Source = ImageSource.FromFile("Images\\\\MaleBigN.png") }
            };
            Grid.SetColumn(pinoAvatarFrame, 0);
            Grid.SetRow(pinoAvatarFrame, 0);
            Grid.SetRowSpan(pinoAvatarFrame, 2);
            pinoHeaderStack.Children.Add(pinoAvatarFrame);
            var pinoNameStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            pinoNameStack.Children.Add(new Label
            {
                Text = "Pino",
                Style = (Style)LookupResource("Text"),
                HorizontalOptions = LayoutOptions.Start
            });
            pinoNameStack.Children.Add(new Label
            {
                Text = "Italiano",
                Style = (Style)LookupResource("InfoText"),
                HorizontalOptions = LayoutOptions.Start
            });
            pinoHeaderStack.Children.Add(pinoNameStack);
            pinoStack.Children.Add(pinoHeaderStack);

            var pinoPlaybackGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                HeightRequest = 25d,
                Padding = new Thickness(5d, 0d),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var playPinoButton = new ReactiveLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            playPinoButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images/PlayFullMini.png"));
            playPinoButton.SetValue(ReactiveLayout.PaddingProperty, new Thickness(5d));
            playPinoButton.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
            playPinoButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Transparent);
            playPinoButton.SetValue(ReactiveLayout.MouseOverFillingColorProperty, Color.Gray);
            playPinoButton.Tapped += PlayPinoSampleVoice_Tapped;
            Grid.SetColumn(playPinoButton, 0);
            pinoPlaybackGrid.Children.Add(playPinoButton);
            var stopPinoButton = new ReactiveLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            stopPinoButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images/StopBig.png"));
            stopPinoButton.SetValue(ReactiveLayout.PaddingProperty, new Thickness(5d));
            stopPinoButton.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
            stopPinoButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Transparent);
            stopPinoButton.SetValue(ReactiveLayout.MouseOverFillingColorProperty, Color.Gray);
            stopPinoButton.Tapped += StopSampleVoice_Tapped;
            Grid.SetColumn(stopPinoButton, 1);
            pinoPlaybackGrid.Children.Add(stopPinoButton);
            pinoStack.Children.Add(pinoPlaybackGrid);

            var activatePinoTrialButton = new ReactiveLayout
            {
                Style = (Style)LookupResource("TrialVoiceButton")
            };
            activatePinoTrialButton.SetBinding(IsVisibleProperty, "IsPinoTrialAvailable");
            activatePinoTrialButton.Tapped += ActivatePinoTrialVoiceButton_Tapped;
            pinoStack.Children.Add(activatePinoTrialButton);

            var pinoDaysLeftBar = new ContentView
            {
                BackgroundColor = (Color)LookupResource("BarColor"),
                Margin = new Thickness(-20d, 0d, -20d, -20d)
            };
            var pinoDaysLeftFormatted = new FormattedString();
            pinoDaysLeftFormatted.Spans.Add(new Span { Text = (string)TranslateKey("AvailableFor") });
            pinoDaysLeftFormatted.Spans.Add(new Span { Text = ": " });
            var pinoDaysLeftSpan = new Span();
            pinoDaysLeftSpan.SetBinding(Span.TextProperty, "PinoTrialDaysLeft");
            pinoDaysLeftFormatted.Spans.Add(pinoDaysLeftSpan);
            pinoDaysLeftFormatted.Spans.Add(new Span { Text = " " });
            pinoDaysLeftFormatted.Spans.Add(new Span { Text = (string)TranslateKey("Days") });
            pinoDaysLeftBar.Content = new Label
            {
                Style = (Style)LookupResource("SecondaryText"),
                FontSize = (double)LookupResource("SmallFontSize"),
                Margin = new Thickness(4d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FormattedText = pinoDaysLeftFormatted
            };
            pinoStack.Children.Add(pinoDaysLeftBar);

            var pinoTrialEndedLabel = new Label
            {
                Text = (string)TranslateKey("TrialEndedMessage"),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = (double)LookupResource("SmallFontSize"),
                Margin = new Thickness(4d)
            };
            pinoTrialEndedLabel.SetBinding(IsVisibleProperty, "IsPinoTrialEnded");
            pinoStack.Children.Add(pinoTrialEndedLabel);

            pinoFrame.Content = pinoStack;
            voicesStack.Children.Add(pinoFrame);

            // Desiree voice card
            var desireeFrame = new Frame
            {
                BorderColor = Color.LightGray,
                CornerRadius = 10f,
                Padding = new Thickness(20d),
                WidthRequest = 200d
            };
            var desireeStack = new StackLayout { Spacing = 20d };

            var desireeHeaderStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };
            var desireeAvatarFrame = new Frame
            {
                HeightRequest = 40d,
                WidthRequest = 40d,
                CornerRadius = 40f,
                BackgroundColor = Color.LightGray,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Content = new Image { Source = ImageSource.FromFile("Images\\\\FemaleBigN.png") }
            };
            Grid.SetColumn(desireeAvatarFrame, 0);
            Grid.SetRow(desireeAvatarFrame, 0);
            Grid.SetRowSpan(desireeAvatarFrame, 2);
            desireeHeaderStack.Children.Add(desireeAvatarFrame);
            var desireeNameStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            desireeNameStack.Children.Add(new Label
            {
                Text = "Desiree",
                Style = (Style)LookupResource("Text"),
                HorizontalOptions = LayoutOptions.Start
            });
            desireeNameStack.Children.Add(new Label
            {
                Text = "Italiano",
                Style = (Style)LookupResource("InfoText"),
                HorizontalOptions = LayoutOptions.Start
            });
            desireeHeaderStack.Children.Add(desireeNameStack);
            desireeStack.Children.Add(desireeHeaderStack);

            var desireePlaybackGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                HeightRequest = 25d,
                Padding = new Thickness(5d, 0d),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var playDesireeButton = new ReactiveLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            playDesireeButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images/PlayFullMini.png"));
            playDesireeButton.SetValue(ReactiveLayout.PaddingProperty, new Thickness(5d));
            playDesireeButton.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
            playDesireeButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Transparent);
            playDesireeButton.SetValue(ReactiveLayout.MouseOverFillingColorProperty, Color.Gray);
            playDesireeButton.Tapped += PlayDesireeSampleVoice_Tapped;
            Grid.SetColumn(playDesireeButton, 0);
            desireePlaybackGrid.Children.Add(playDesireeButton);
            var stopDesireeButton = new ReactiveLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            stopDesireeButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images/StopBig.png"));
            stopDesireeButton.SetValue(ReactiveLayout.PaddingProperty, new Thickness(5d));
            stopDesireeButton.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
            stopDesireeButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Transparent);
            stopDesireeButton.SetValue(ReactiveLayout.MouseOverFillingColorProperty, Color.Gray);
            stopDesireeButton.Tapped += StopSampleVoice_Tapped;
            Grid.SetColumn(stopDesireeButton, 1);
            desireePlaybackGrid.Children.Add(stopDesireeButton);
            desireeStack.Children.Add(desireePlaybackGrid);

            var activateDesireeTrialButton = new ReactiveLayout
            {
                Style = (Style)LookupResource("TrialVoiceButton")
            };
            activateDesireeTrialButton.SetBinding(IsVisibleProperty, "IsDesireeTrialAvailable");
            activateDesireeTrialButton.Tapped += ActivateDesireeTrialVoiceButton_Tapped;
            desireeStack.Children.Add(activateDesireeTrialButton);

            var desireeDaysLeftBar = new ContentView
            {
                BackgroundColor = (Color)LookupResource("BarColor"),
                Margin = new Thickness(-20d, 0d, -20d, -20d)
            };
            var desireeDaysLeftFormatted = new FormattedString();
            desireeDaysLeftFormatted.Spans.Add(new Span { Text = (string)TranslateKey("AvailableFor") });
            desireeDaysLeftFormatted.Spans.Add(new Span { Text = ": " });
            var desireeDaysLeftSpan = new Span();
            desireeDaysLeftSpan.SetBinding(Span.TextProperty, "DesireeTrialDaysLeft");
            desireeDaysLeftFormatted.Spans.Add(desireeDaysLeftSpan);
            desireeDaysLeftFormatted.Spans.Add(new Span { Text = " " });
            desireeDaysLeftFormatted.Spans.Add(new Span { Text = (string)TranslateKey("Days") });
            desireeDaysLeftBar.Content = new Label
            {
                Style = (Style)LookupResource("SecondaryText"),
                FontSize = (double)LookupResource("SmallFontSize"),
                Margin = new Thickness(4d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FormattedText = desireeDaysLeftFormatted
            };
            desireeStack.Children.Add(desireeDaysLeftBar);

            var desireeTrialEndedLabel = new Label
            {
                Text = (string)TranslateKey("TrialEndedMessage"),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = (double)LookupResource("SmallFontSize"),
                Margin = new Thickness(4d)
            };
            desireeTrialEndedLabel.SetBinding(IsVisibleProperty, "IsDesireeTrialEnded");
            desireeStack.Children.Add(desireeTrialEndedLabel);

            desireeFrame.Content = desireeStack;
            voicesStack.Children.Add(desireeFrame);

            trialStack.Children.Add(voicesStack);
            mainStack.Children.Add(trialStack);

            scrollView.Content = mainStack;
            rootGrid.Children.Add(scrollView);
            Content = rootGrid;
        }

        /// <summary>
        /// Checks this view's own resources before the application's, so the locally added
        /// "TrialVoiceButton" style is found. A missing key returns null, which makes the (double)
        /// and (Color) casts at call sites throw.
        /// </summary>
        private object LookupResource(string key)
        {
            // Local resources are checked first, so a key defined both here and in the application
            // resolves to this view's value.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The null checks let the lookup fall through to null when there is no application or
            // no resource dictionary, instead of throwing.
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Returns object, so text call sites cast it to string, while a style setter stores the
        /// result uncast.
        /// </summary>
        private static object TranslateKey(string key)
        {
            IMarkupExtension extension = new TranslateExtension { Text = key };
            // Passes no service provider; TranslateExtension must not depend on one.
            return extension.ProvideValue(null);
        }
    }
}
