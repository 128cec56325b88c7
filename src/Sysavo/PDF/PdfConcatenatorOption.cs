using iTextSharp.text;

namespace Sysavo.PDF {
    public class PdfConcatenatorOption {
        public bool AddOutlines { get; set; }
        public bool CopyOutlines { get; set; }
        /// <summary>The destination style of a per-file bookmark, such as "Fit" or "FitH".</summary>
        public string FittingStyle { get; set; } = "Fit";
        public Margins Margins { get; set; } = new Margins();
        /// <summary>The page size that images are fitted into; null gives each image its own size.</summary>
        public Rectangle PageSize { get; set; }

        public Rectangle GetBounds() {
            return PageSize;
        }
    }
}
