namespace Sysavo.PDF {
    public enum ImageFileType {
        PDF,
        TIFF,
        /// <summary>Any other image, or an unknown file.</summary>
        Other
    }
}
