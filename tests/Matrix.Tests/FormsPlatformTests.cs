/*
 * Checks that Xamarin.Forms works in the test process: a new Application becomes
 * Application.Current, and a label bound through its page's binding context follows the source
 * object when a property changes.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests
{
    public class FormsPlatformTests
    {
        /// <summary>
        /// Raises PropertyChanged on every set, even with an unchanged value, which is what the
        /// binding listens to.
        /// </summary>
        class Source : INotifyPropertyChanged
        {
            string text;
            public event PropertyChangedEventHandler PropertyChanged;
            public string Text
            {
                get => text;
                set { text = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text))); }
            }
        }

        [Fact]
        public void ApplicationPageBindingFollowsItsSource()
        {
            Forms.Init();
            var label = new Label();
            label.SetBinding(Label.TextProperty, nameof(Source.Text));
            var source = new Source { Text = "one" };
            // The label has no binding context of its own, so it inherits the page's.
            var app = new Application { MainPage = new ContentPage { Content = label, BindingContext = source } };

            source.Text = "two";

            Assert.Same(app, Application.Current);
            Assert.Equal("two", label.Text);
            Assert.Equal(14, label.FontSize);
        }
    }
}
