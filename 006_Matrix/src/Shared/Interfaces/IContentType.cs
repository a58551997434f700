/*
 * Contract exposing a content type as a settable string.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IContentType
    {
        string ContentType { get; set; }
    }
}
