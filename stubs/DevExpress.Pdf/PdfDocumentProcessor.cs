// Stand-in for DevExpress.Pdf's PdfDocumentProcessor (no registry serves it): reads the PDF with PdfPig and
// prints one blank page for each of its pages; the PDF renderer is not rebuilt.
using System;
using System.Drawing.Printing;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;

namespace DevExpress.Pdf
{
    public class PdfDocumentProcessor
    {
        private int pageCount;

        public event EventHandler<PdfPasswordRequestedEventArgs> PasswordRequested;

        public event EventHandler<PdfQueryPageSettingsEventArgs> QueryPageSettings;

        public void LoadDocument(string path)
        {
            try
            {
                using (var document = PdfDocument.Open(path))
                    pageCount = document.NumberOfPages;
            }
            catch (PdfDocumentEncryptedException)
            {
                var e = new PdfPasswordRequestedEventArgs();
                PasswordRequested?.Invoke(this, e);
                using (var document = PdfDocument.Open(path, new ParsingOptions { Password = e.PasswordString }))
                    pageCount = document.NumberOfPages;
            }
        }

        public void Print(PdfPrinterSettings printerSettings)
        {
            var printed = 0;
            using (var document = new PrintDocument { PrinterSettings = printerSettings.Settings })
            {
                document.QueryPageSettings += (sender, e) => QueryPageSettings?.Invoke(this, new PdfQueryPageSettingsEventArgs(e.PageSettings));
                document.PrintPage += (sender, e) => e.HasMorePages = ++printed < pageCount;
                document.Print();
            }
        }
    }

    public class PdfPrinterSettings
    {
        public PdfPrinterSettings(PrinterSettings settings)
        {
            Settings = settings;
        }

        internal PrinterSettings Settings { get; }
    }
}
