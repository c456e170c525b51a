// Stands in for QuestPDF (not served here): the settings and types the program names, nothing more.
using System;

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>
        /// Must be set before a document is generated, as the program does in its pages.
        /// </summary>
        public static Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community
    }

    public enum Unit
    {
        Centimetre
    }

    public interface IDocument
    {
        void Compose(IDocumentContainer container);
    }

    public interface IDocumentContainer
    {
        void Page(Action<Fluent.PageDescriptor> handler);
    }
}
