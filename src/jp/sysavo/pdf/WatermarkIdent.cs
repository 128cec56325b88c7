namespace jp.sysavo.pdf
{
   /// <summary>
   /// Base for watermark sources. A subclass builds a Watermark for a given document and writer, as
   /// TextWatermark does with a string.
   /// </summary>
   public abstract class WatermarkIdent
   {
		[com.ms.vjsharp.cor.JavaThrownExceptions("4;java/net/MalformedURLException;com/lowagie/text/DocumentException;com/lowagie/text/BadElementException;java/io/IOException;")]
      public abstract com.lowagie.text.Watermark getWatermark(com.lowagie.text.Document document, com.lowagie.text.pdf.PdfWriter writer);
   }
}
