/*
 * Turns a concession print stream into PDF bytes. The concession data is copied into a PrintStream
 * marked as a ticket stream and handed to PrintAtHomePdfGenerator, along with the application base
 * directory as the resource folder and the user's language context. The resulting DynamicPDF
 * Document is then drawn to a byte array.
 */
using ceTe.DynamicPDF;
using Calrevel.Connect.WebClient;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
    public class ConcessionPrintingService : IConcessionPrintingService
    {
        private readonly IUserLanguageService _userLanguageService;
        private readonly ILogger _logger;

        public ConcessionPrintingService(IUserLanguageService userLanguageService, ILogger logger)
        {
            _userLanguageService = userLanguageService;
            _logger = logger;
        }

        public byte[] GetBinaryPdfForConcessionPrintStream(ConcessionPrintStream concessionPrintStream)
        {
            Document generatedPdfDocument = GetGeneratedPdfPrintStream(GetWcPrintStreamForConcessionPrintStream(concessionPrintStream));

            // A null document from the generator gives null bytes instead of an exception.
            return generatedPdfDocument != null ? generatedPdfDocument.Draw() : null;
        }

        private PrintStream GetWcPrintStreamForConcessionPrintStream(ConcessionPrintStream concessionPrintStream)
        {
            var convertedPrintStream = new PrintStream
            {
                PrintDocumentType = concessionPrintStream.DocumentType,
                Data = concessionPrintStream.PrintStream,
                IsTicketStream = true,
                VoucherTypeProductCode = concessionPrintStream.ItemCode,
                CinemaId = concessionPrintStream.CinemaId
            };

            return convertedPrintStream;
        }

        private Document GetGeneratedPdfPrintStream(PrintStream printStream)
        {
            var resourceFolderPath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            var printGenerator = new PrintAtHomePdfGenerator(_logger);
            // The print stream is passed by ref, so the generator may replace it, but the local is
            // not read again afterwards.
            var generatedPdfDocument = printGenerator.CreatePdf(resourceFolderPath, _userLanguageService.GetUserLanguageContext(), ref printStream);

            return generatedPdfDocument;
        }
    }
}
