/*
 * Joins the inputs named after the output path into one PDF, giving the concatenator a console
 * prompt as its password source.
 */
using System;
using System.IO;
using System.Text;

using Sysavo.PDF;

// Usage: Concat OUTPUT.pdf INPUT...  (PDF, image, TIFF or URL)
class Program {
    static void Main(string[] args) {
        using (var output = File.Create(args[0]))
        using (var concatenator = new PdfConcatenator2(output)) {
            for (int i = 1; i < args.Length; i++) {
                var input = args[i];
                // A fresh listener per input lets the prompt name the file being appended; each
                // lambda captures its own copy of input.
                concatenator.PasswordListener = () => {
                    Console.Write("Password for " + input + ": ");
                    var line = Console.ReadLine();
                    // ReadLine gives null at end of input, and that null is passed on as no
                    // answer.
                    return line == null ? null : Encoding.ASCII.GetBytes(line);
                };
                concatenator.Append(input, null, true, true);
            }
        }
    }
}
