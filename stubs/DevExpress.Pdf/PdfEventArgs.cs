// Stand-in for DevExpress.Pdf (no registry serves it): only the members that lifelineweb-addons calls.
using System;
using System.Drawing.Printing;

namespace DevExpress.Pdf
{
    public class PdfQueryPageSettingsEventArgs : QueryPageSettingsEventArgs
    {
        public PdfQueryPageSettingsEventArgs(PageSettings pageSettings) : base(pageSettings)
        {
        }
    }

    public class PdfPasswordRequestedEventArgs : EventArgs
    {
        public string PasswordString { get; set; }
    }
}
