using System.Threading.Tasks;
using Xunit;
namespace Matrix.Tests
{
    [Collection("Process environment")]
    public class TmpTests
    {
        [Fact]
        public async Task Make()
        {
            await HeadTests.SharedApp.Value;
            new Matrix.View.Plugins.Text.TextEditorView();
        }
    }
}
