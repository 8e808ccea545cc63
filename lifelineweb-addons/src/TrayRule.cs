/*
 * Pairs a file-name test with a printer tray name; RuleMatch finds that tray among a printer's
 * paper sources and reports whether a file name passes the test.
 */
using System.Drawing.Printing;

namespace lifelineweb_addons
{
    public class TrayRule
    {
        public string TestFileName { get; set; }
        public string TestFileNameValue { get; set; }
        public string SuccessTrayName { get; set; }

        public PaperSource PaperSourceSuccess { get; set; }

        /// <summary>
        /// PaperSourceSuccess becomes the last source whose name equals SuccessTrayName ignoring
        /// case and outer spaces; with no match it keeps its earlier value, possibly null, even
        /// when true is returned.
        /// </summary>
        public bool RuleMatch(string FileName, PrinterSettings.PaperSourceCollection PaperSources)
        {
            foreach (PaperSource paperSource in PaperSources)
            {
                if (paperSource.SourceName.ToLower().Trim() == this.SuccessTrayName.ToLower().Trim())
                {
                    PaperSourceSuccess = paperSource;
                }
            }

            // "*" matches any file whatever TestFileName is; test names other than "Contains" or
            // "StartsWith" yield false.
            if (TestFileNameValue == "*")
                return true;

            if (TestFileName == "Contains" && FileName.Contains(TestFileNameValue))
                return true;
            if (TestFileName == "StartsWith")
            {
                return FileName.StartsWith(TestFileNameValue);
            }
            return false;
        }
    }
}
