using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torletra.MailMigration.PDFExtract
{
    public static class PdfSharpHelper
    {
        /// <summary>
        /// Pages are joined with a newline after each one, including null pages, so page breaks are
        /// kept. Fragments within a page are concatenated with no separator, for example "Hel" and
        /// "lo" become "Hello".
        /// </summary>
        public static string GetText(byte[] pdfBytes)
        {
            using (MemoryStream pdfStream = new MemoryStream(pdfBytes))
            {
                using (PdfDocument document = PdfReader.Open(pdfStream, PdfDocumentOpenMode.ReadOnly))
                {
                    StringBuilder textBuilder = new StringBuilder();
                    foreach (PdfPage page in document.Pages)
                    {
                        if (page != null)
                        {
                            // Get an array of text fragments.  Each Portion of text that appears on the
                            // same line is it's own fragment.
                            foreach (string pageText in page.ExtractText())
                            {
                                textBuilder.Append(pageText);
                            }
                        }

                        //Insert newline
                        textBuilder.AppendLine();
                    }

                    return textBuilder.ToString();
                }
            }
        }

        /// <summary>
        /// Returns all text of all the operator objects contained in the Page
        /// </summary>
        public static IEnumerable<string> ExtractText(this PdfPage page)
        {
            // Parses the page content stream into operators; text is only collected from Tj/TJ
            // operands.
            return ((CObject)ContentReader.ReadContent(page)).ExtractText();
        }

        /// <summary>
        /// Iterates through a CObject recursively until a COperator is found to parse it's text
        /// </summary>
        public static IEnumerable<string> ExtractText(this CObject cObject)
        {
            /* TEXT PARSER:
             * These tags define fonts, positions, spacing, and other non-displaying aspects of how to display the text itself:
             * Tc - Character spacing
             * Td - Move text position
             * TD - Move text position (set leading)
             * TL - Leading
             * Tm - Set the whole text matrix
             * Tz - Horizontal stretch
             * 
             * These tags act as commands to display specific text:
             * ' - Move to the next line and draw a string
             * " - Move to the next line, set spacing, and draw a string
             * BT - Start drawing text.
             * ET - Stop drawing text.
             * Tf - Select a font
             * Tj - Draw a string (of body text)
             * TJ - Draw a starring (of body text) with per-letter spacing adjustments
             * Tr - Set the text rendering mode
             * Ts - Set the rise of text
             * Tw - Set the word spacing */

            //if cObject is COperator, Extract.Text() data if applicable
            if (cObject is COperator)
            {
                COperator cOperator = cObject as COperator;
                //Tj and TJ are the two operators that display strings in a PDF
                if (cOperator.OpCode.Name == OpCodeName.Tj.ToString() ||
                    cOperator.OpCode.Name == OpCodeName.TJ.ToString())
                {
                    //Write the Extract.Text for the given Operator, if applicable
                    foreach (CObject cOperand in cOperator.Operands)
                    {
                        foreach (string stringOperand in ExtractText(cOperand))
                        {
                            yield return stringOperand;
                        }
                    }
                }
            }

            //else if cObject is CArray or CSequence, iterate through the children of cObject
            //and call ExtractText on each child
            else if (cObject is CSequence)
            {
                CSequence cSequence = cObject as CSequence;
                foreach (CObject innerObject in cSequence)
                {
                    foreach (string text in ExtractText(innerObject))
                    {
                        yield return text;
                    }
                }
            }

            else if (cObject is CString)
            {
                CString cString = cObject as CString;
                yield return cString.Value;
            }
        }
    }   
}
