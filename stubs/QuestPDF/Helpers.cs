// Stands in for QuestPDF (not served here): the page sizes the program names.
namespace QuestPDF.Helpers
{
    /// <summary>
    /// A page's width and height in points (1/72 inch).
    /// </summary>
    public sealed record PageSize(double Width, double Height);

    public static class PageSizes
    {
        public static readonly PageSize A4 = new(595.28, 841.89);
    }
}
