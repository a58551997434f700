using System.Threading.Tasks;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests
{
    /// <summary>The app's controls as a page's XAML makes them: constructed, then given the page's attributes.</summary>
    public class ControlsTests
    {
        [Fact]
        public async Task Switch_GivenAThumbHeightByItsPage_HasARoundKnobThatFitsTheThumb()
        {
            await HeadTests.SharedApp.Value;
            var toggle = new DSwitch { ThumbHeightRequest = 40 };

            // The knob is as high and wide as the thumb within its border of 2, and round.
            var knob = toggle.FindByName<ThicknedFrame>("Track");
            Assert.Equal((38d, 38d, 19f), (knob.WidthRequest, knob.HeightRequest, knob.CornerRadius));
            Assert.Equal(38d, toggle.TrackHeight);
            Assert.Equal(20f, toggle.FindByName<ThicknedFrame>("Thumb").CornerRadius);
        }
    }
}
