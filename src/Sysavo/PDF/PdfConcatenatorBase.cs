/*
 * Holds the output stream, encryption settings and viewer preference that concatenators share.
 * Setup records these values and checks the encryption length. Dispose closes the document once
 * something has assigned it.
 */
using System;
using System.IO;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Sysavo.PDF {
    public abstract class PdfConcatenatorBase : IDisposable {
        protected Document document;
        protected Stream outStream;
        protected string userPassword;
        protected string ownerPassword;
        protected int permissions;
        protected int encryptionStrength;
        protected int viewerPreference;

        /// <summary>
        /// encryptionLength 0 means no encryption; 40 and 128 choose the standard encryption of
        /// that many bits.
        /// </summary>
        protected void Setup(Stream outStream, int encryptionLength, string userPassword, string ownerPassword, int permissions, int viewerPreference) {
            this.outStream = outStream;
            this.viewerPreference = viewerPreference;
            switch (encryptionLength) {
            case 0:
                // With no encryption it returns before storing passwords and permissions, so they
                // and encryptionStrength keep their defaults of null and 0.
                return;
            case 40:
                encryptionStrength = PdfWriter.STANDARD_ENCRYPTION_40;
                break;
            case 128:
                encryptionStrength = PdfWriter.STANDARD_ENCRYPTION_128;
                break;
            // Any other length, such as 56, is refused before any password is stored.
            default:
                throw new ArgumentException("encryptionLength must be 0, 40 or 128", nameof(encryptionLength));
            }
            this.userPassword = userPassword;
            this.ownerPassword = ownerPassword;
            this.permissions = permissions;
        }

        /// <summary>
        /// document stays null until something assigns it, so disposing earlier closes nothing;
        /// outStream is not closed here.
        /// </summary>
        public virtual void Dispose() {
            if (document != null) {
                document.Close();
            }
        }
    }
}
