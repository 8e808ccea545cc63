/*
 * DevExpress PDF event handlers that take one argument beyond the event signature, so they must be
 * attached through a lambda supplying the paper source or PDF password.
 */
using DevExpress.Pdf;

namespace lifelineweb_addons
{
    public static class DevExpressUtils
    {
        public static void OnQueryPageSettings(object sender, PdfQueryPageSettingsEventArgs e, System.Drawing.Printing.PaperSource PaperSource)
        {
            e.PageSettings.PaperSource = PaperSource;
        }

        public static void PdfDocumentProcessor_PasswordRequested(object sender, PdfPasswordRequestedEventArgs e, string PdfPassword)
        {
            e.PasswordString = PdfPassword;
        }
    }
}
