// Stands in for QuestPDF (not served here): the fluent calls the program makes, drawn with PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocument
    {
        private readonly Action<IDocumentContainer> handler;

        private Document(Action<IDocumentContainer> handler) => this.handler = handler;

        public static Document Create(Action<IDocumentContainer> handler) => new(handler);

        public void Compose(IDocumentContainer container) => handler(container);
    }

    public sealed class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        internal double MarginPoints;
        internal readonly Container Body = new();

        public void Size(PageSize size) => PageSize = size;

        /// <summary>
        /// The unit argument is ignored and the value is always taken as centimetres, unlike
        /// QuestPDF, which converts by the given unit.
        /// </summary>
        public void Margin(float value, Unit unit) => MarginPoints = XUnit.FromCentimeter(value).Point;

        public Container Content() => Body;
    }

    /// <summary>
    /// One slot of the layout: holds a column or a text, optionally centred.
    /// </summary>
    public sealed class Container
    {
        internal bool Centered;
        internal ColumnDescriptor? ColumnContent;
        internal TextSpanDescriptor? TextContent;

        public Container AlignCenter()
        {
            Centered = true;
            return this;
        }

        public void Column(Action<ColumnDescriptor> handler)
        {
            ColumnContent = new ColumnDescriptor();
            handler(ColumnContent);
        }

        public TextSpanDescriptor Text(string text) => TextContent = new TextSpanDescriptor(text);
    }

    public sealed class ColumnDescriptor
    {
        internal readonly List<Container> Items = new();

        public Container Item()
        {
            var item = new Container();
            Items.Add(item);
            return item;
        }
    }

    public sealed class TextSpanDescriptor
    {
        internal readonly string Content;
        internal float Size = 12;
        internal bool IsBold;

        internal TextSpanDescriptor(string content) => Content = content;

        public TextSpanDescriptor FontSize(float value)
        {
            Size = value;
            return this;
        }

        public TextSpanDescriptor Bold()
        {
            IsBold = true;
            return this;
        }
    }

    public static class GenerateExtensions
    {
        public static void GeneratePdf(this IDocument document, string filePath)
        {
            using var stream = File.Create(filePath);
            document.GeneratePdf(stream);
        }

        public static void GeneratePdf(this IDocument document, Stream stream)
        {
            if (Settings.License == null)
                throw new InvalidOperationException("QuestPDF.Settings.License must be set before a document is generated.");
            PdfRenderer.Render(document).Save(stream, false);
        }
    }

    /// <summary>
    /// Lays the texts out top to bottom, wrapping words at the page's width and starting a new page
    /// when a line would pass the bottom margin.
    /// </summary>
    internal sealed class PdfRenderer : IDocumentContainer
    {
        static PdfRenderer()
        {
            GlobalFontSettings.FontResolver = new MachineFontResolver();
        }

        private readonly PdfDocument pdf = new();

        public static PdfDocument Render(IDocument document)
        {
            var renderer = new PdfRenderer();
            document.Compose(renderer);
            return renderer.pdf;
        }

        public void Page(Action<PageDescriptor> handler)
        {
            var descriptor = new PageDescriptor();
            handler(descriptor);
            var texts = new List<(TextSpanDescriptor Text, bool Centered)>();
            Collect(descriptor.Body, false, texts);

            double margin = descriptor.MarginPoints;
            double width = descriptor.PageSize.Width - 2 * margin;
            double bottom = descriptor.PageSize.Height - margin;
            XGraphics? gfx = null;
            double y = 0;
            foreach (var (text, centered) in texts)
            {
                var font = new XFont(MachineFontResolver.Family, text.Size, text.IsBold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
                double lineHeight = font.GetHeight();
                foreach (string line in Wrap(text.Content, font, width))
                {
                    if (gfx == null || y + lineHeight > bottom)
                    {
                        gfx?.Dispose();
                        var page = pdf.AddPage();
                        page.Width = XUnit.FromPoint(descriptor.PageSize.Width);
                        page.Height = XUnit.FromPoint(descriptor.PageSize.Height);
                        gfx = XGraphics.FromPdfPage(page);
                        y = margin;
                    }
                    double x = margin;
                    if (centered)
                        x += (width - gfx.MeasureString(line, font).Width) / 2;
                    gfx.DrawString(line, font, XBrushes.Black, new XPoint(x, y), XStringFormats.TopLeft);
                    y += lineHeight;
                }
            }
            gfx?.Dispose();
        }

        private static void Collect(Container container, bool centered, List<(TextSpanDescriptor, bool)> texts)
        {
            centered |= container.Centered;
            if (container.TextContent != null)
                texts.Add((container.TextContent, centered));
            foreach (var item in container.ColumnContent?.Items ?? new List<Container>())
                Collect(item, centered, texts);
        }

        private static IEnumerable<string> Wrap(string text, XFont font, double width)
        {
            var measure = XGraphics.CreateMeasureContext(new XSize(width, width), XGraphicsUnit.Point, XPageDirection.Downwards);
            string line = "";
            foreach (string word in text.Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && measure.MeasureString(candidate, font).Width > width)
                {
                    yield return line;
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            yield return line;
        }
    }

    /// <summary>
    /// Takes the fonts from the machine: Arial on Windows, DejaVu Sans (Debian's fonts-dejavu-core) elsewhere.
    /// </summary>
    internal sealed class MachineFontResolver : IFontResolver
    {
        internal const string Family = "Sans";

        private static readonly string WindowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

        private static readonly Dictionary<string, string[]> Faces = new()
        {
            ["regular"] = new[] { Path.Combine(WindowsFonts, "arial.ttf"), "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf" },
            ["bold"] = new[] { Path.Combine(WindowsFonts, "arialbd.ttf"), "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf" },
        };

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
            => new(bold ? "bold" : "regular");

        public byte[]? GetFont(string faceName)
        {
            foreach (string path in Faces[faceName])
                if (File.Exists(path))
                    return File.ReadAllBytes(path);
            throw new FileNotFoundException("No font file found for " + faceName + ": " + string.Join(", ", Faces[faceName]));
        }
    }
}
