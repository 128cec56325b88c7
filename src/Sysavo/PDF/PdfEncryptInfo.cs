namespace Sysavo.PDF {
    public class PdfEncryptInfo {
        /// <summary>0 (no encryption), 40 or 128.</summary>
        public int encryptionLength;
        public string userPassword;
        public string ownerPassword;
        /// <summary>PdfWriter.ALLOW_* flags.</summary>
        public int permissions;
    }
}
