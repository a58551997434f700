/*
 * PDF fit: FitToHeight is value 0 and FitToWidth is value 1.
 */
namespace Matrix.Shared.Enums
{
    public enum PdfFitMode
    {
        FitToHeight,
        FitToWidth
    }
}
