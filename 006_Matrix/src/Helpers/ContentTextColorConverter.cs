namespace Matrix.Helpers
{
    /// <summary>
    /// A content's text colour, stored as hex text, as the Color its label shows.
    /// </summary>
    public class ContentTextColorConverter : ColorFromHexConverter
    {
    }
}
