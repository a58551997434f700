namespace Matrix.Shared.Models
{
    /// <summary>
    /// A web image search result; Key names the file it is saved to.
    /// </summary>
    public class WebImage
    {
        public string Key { get; set; }

        public string OriginalImageUrl { get; set; }
    }
}
