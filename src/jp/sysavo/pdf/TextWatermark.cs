/*
 * Builds a watermark that draws one text string scaled to fill the page area inside the margins,
 * either along the area's diagonal or horizontally. getWatermark measures the text at a reference
 * size of 180 points, with a line height of yohaku times the font size. From this it computes a
 * scale factor and offset so that the text box fits the area. The text is drawn into a template of
 * the area's size, and the template is wrapped as an image placed at the left and bottom margins.
 * Layout, font family and color can be changed and are read on each call.
 */
namespace jp.sysavo.pdf
{
   using System;
   
   public class TextWatermark:WatermarkIdent
   {
		private int layout;
		private System.String text;
		private System.String fontFamilyName;
		private global::java.awt.Color color;
		
		public const int DIAGONAL = 1; //斜め
		public const int HORIZONTAL = 2; //水平
		public const int defaultLayout = DIAGONAL;
		
		public const System.String defaultFontFamily = "Helvetica";
		public static readonly global::java.awt.Color defaultColor = new global::java.awt.Color(0, 0, 0);
		
		public TextWatermark(System.String text):this(text, defaultLayout, defaultFontFamily)
		{
		}
		public TextWatermark(System.String text, System.String fontFamilyName):this(text, defaultLayout, fontFamilyName)
		{
		}
		
		public TextWatermark(System.String text, int layout, System.String fontFamilyName):this(text, layout, fontFamilyName, defaultColor)
		{
		}
		
		/// <summary>
		/// The arguments are not checked. A layout other than DIAGONAL or HORIZONTAL only fails
		/// later, in getWatermark.
		/// </summary>
		public TextWatermark(System.String text, int layout, System.String fontFamilyName, global::java.awt.Color color)
		{
			this.layout = defaultLayout;
			this.text = null;
			this.fontFamilyName = defaultFontFamily;
			this.color = defaultColor;
			this.fontFamilyName = fontFamilyName;
			this.layout = layout;
			this.text = text;
			this.color = color;
		}
		
      public virtual System.String getText()
		{
			return text;
		}
		
		public virtual void  setColor(global::java.awt.Color color)
		{
			this.color = color;
		}
		
		public virtual global::java.awt.Color getColor()
		{
			return color;
		}
		
		public virtual void  setLayout(int layout)
		{
			this.layout = layout;
		}
		
		public virtual int getLayout()
		{
			return layout;
		}
		
		public virtual void  setFontFamilyName(System.String fontFamilyName)
		{
			this.fontFamilyName = fontFamilyName;
		}
		
		public virtual System.String getFontFamilyName()
		{
			return fontFamilyName;
		}

		/// <summary>
		/// This is the ratio of line height to font size, used for the text box height and for the
		/// baseline offset.
		/// </summary>
		private const double yohaku = 1.2f;
		[com.ms.vjsharp.cor.JavaThrownExceptions("4;java/net/MalformedURLException;com/lowagie/text/DocumentException;com/lowagie/text/BadElementException;java/io/IOException;")]
		public override com.lowagie.text.Watermark getWatermark(com.lowagie.text.Document document, com.lowagie.text.pdf.PdfWriter writer)
		{
			com.lowagie.text.Rectangle size = document.getPageSize();
			float w = size.width() - (document.leftMargin() + document.rightMargin());
			float h = size.height() - (document.bottomMargin() + document.topMargin());
			com.lowagie.text.pdf.PdfContentByte byteContent = writer.getDirectContent();
			com.lowagie.text.pdf.PdfTemplate tp = byteContent.createTemplate(w, h);
			com.lowagie.text.pdf.BaseFont font = com.lowagie.text.pdf.BaseFont.createFont(fontFamilyName, jp.sysavo.pdf.LibPDFStuff.getDefaultEncoding(fontFamilyName), false);
			
			float fontSize = 180;
			double strWidth = font.getWidthPoint(text, fontSize);
			double strHeight = fontSize * yohaku;
			
			double theta;
			double aspect = 1;
			double translateY;
			double translateX;
			// theta2 is the angle of the area's diagonal and theta1 is the angle of the text box's
			// diagonal. The text is rotated by theta2.
			if (layout == DIAGONAL)
			{
				double theta1 = System.Math.Atan2(strHeight, strWidth);
				double theta2 = System.Math.Atan2(h, w);
				theta = theta2;
				// Below 45 degrees the vertical extent of the rotated box, which is the box
				// diagonal times sin(theta2+theta1), limits the scale. The horizontal extent,
				// strWidth*cos + strHeight*sin, is then centered in w.
				if (theta2 < 0.7853981633974483d)
				{
					//縦方向の長さを使う
					aspect = h / System.Math.Sin(theta2 + theta1) / System.Math.Sqrt(strHeight * strHeight + strWidth * strWidth);
					translateX = ((w - aspect * (strWidth * System.Math.Cos(theta2) + strHeight * System.Math.Sin(theta2))) / 2);
					translateY = (0);
				}
				else
				{
					//横方向の長さを使う
					aspect = w / System.Math.Cos(theta2 - theta1) / System.Math.Sqrt(strHeight * strHeight + strWidth * strWidth);
					translateX = (aspect * strHeight * System.Math.Sin(theta2));
					translateY = ((h - aspect * (strWidth * System.Math.Sin(theta2) + strHeight * System.Math.Cos(theta2))) / 2);
				}
			}
			else if (layout == HORIZONTAL)
			{
				theta = 0;
				// The code fits whichever dimension binds. For example, with a 500x700 area and a
				// 1000x216 text box, 0.71 is not greater than 4.6, so the scale is 0.5 and the
				// text is centered vertically.
				if (w / h > strWidth / strHeight)
				{
					aspect = h / strHeight;
					translateX = (w - aspect * strWidth) / 2;
					translateY = (0);
				}
				else
				{
					aspect = w / strWidth;
					translateX = (0);
					translateY = (h - aspect * strHeight) / 2;
				}
			}
			else
			{
				throw new global::java.lang.InternalError();
			}
			tp.beginText();
			tp.setFontAndSize(font, (float)(aspect * fontSize));
			tp.setColorFill(color);
			//descentの半分くらい下げているつもり。フォントごとに若干異なりそうだが。
			double verticalCorrection = aspect * fontSize * (yohaku - 1.0f);
			// The angle is given in degrees.
			tp.showTextAligned(com.lowagie.text.pdf.PdfContentByte.ALIGN_LEFT, text, (float) (translateX - verticalCorrection * System.Math.Sin(theta)), (float) (translateY + verticalCorrection * System.Math.Cos(theta)), (float) (theta * (180.0d / System.Math.PI)));
			tp.resetRGBColorFill();
			tp.endText();
			
			com.lowagie.text.ImgTemplate img = new com.lowagie.text.ImgTemplate(tp);
			
			return new com.lowagie.text.Watermark(img, document.leftMargin(), document.bottomMargin());
		}
   }
}
