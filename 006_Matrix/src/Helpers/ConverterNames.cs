namespace Matrix.Helpers
{
    /// <summary>
    /// The name the XAML gives ReverseBoolConverter.
    /// </summary>
    public class InverseBooleanConverter : ReverseBoolConverter
    {
    }

    /// <summary>
    /// The name the XAML gives ColorPickerConverter for a content's text color (a hex string).
    /// </summary>
    public class ContentTextColorConverter : ColorPickerConverter
    {
    }
}
