using System;
using System.Linq;
using Calrevel.Web;
using Calrevel.Web.Language;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;

namespace Calrevel.Connect.WebClient
{
    /// <summary>
    /// Renders a print-at-home print stream as a PDF: one page a printed item, one line of text a
    /// field. Returns null, and logs why, when the stream holds nothing to print.
    /// </summary>
    public class PrintAtHomePdfGenerator
    {
        private const float PageWidth = 595;
        private const float PageHeight = 842;
        private const float LineHeight = 18;
        private readonly ILogger _logger;

        public PrintAtHomePdfGenerator(ILogger logger)
        {
            _logger = logger;
        }

        public Document CreatePdf(string resourceFolderPath, UserLanguageContext userLanguageContext, ref PrintStream printStream)
        {
            if (printStream == null || string.IsNullOrWhiteSpace(printStream.Data))
            {
                _logger.LogMessage("Print at home PDF not generated: the print stream is empty.");
                return null;
            }

            var document = new Document();
            foreach (var item in printStream.Data.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var page = new Page(PageWidth, PageHeight);
                var fields = item.Split('~').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
                for (var i = 0; i < fields.Count; i++)
                {
                    page.Elements.Add(new Label(fields[i], 40, 40 + i * LineHeight, PageWidth - 80, LineHeight));
                }

                document.Pages.Add(page);
            }

            return document;
        }
    }
}
