/*
 * Empty configuration type used as the type argument of the reader view model; it adds nothing to
 * ConfigBase.
 */
using SkiaSharp;
using Matrix.Shared.Plugins;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DEmail.EmailReader
{
    public class EmailReaderConfiguration : ConfigBase
    {
        public EmailReaderConfiguration()
        {

        }
    }
}
