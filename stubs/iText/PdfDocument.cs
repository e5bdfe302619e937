// Stand-in for iText 7's iText.Kernel.Pdf (not served): the members Galsarix.Ics.FileFormats calls
// (walking a PDF's numbered objects and reading a stream's decoded bytes), over PdfPig.
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        internal readonly Stream Stream;

        public PdfReader(Stream stream) => Stream = stream;
    }

    public class PdfDocument
    {
        private readonly UglyToad.PdfPig.PdfDocument _document;

        public PdfDocument(PdfReader reader) => _document = UglyToad.PdfPig.PdfDocument.Open(reader.Stream);

        /// <summary>The size of the cross-reference table: the highest object number plus one.</summary>
        public int GetNumberOfPdfObjects() =>
            (int)_document.Structure.CrossReferenceTable.ObjectOffsets.Keys.Select(k => k.ObjectNumber).DefaultIfEmpty(0).Max() + 1;

        /// <summary>The object with the number, or null when the document holds none.</summary>
        public PdfObject GetPdfObject(int number)
        {
            var reference = _document.Structure.CrossReferenceTable.ObjectOffsets.Keys.FirstOrDefault(k => k.ObjectNumber == number);
            if (reference.ObjectNumber != number)
                return null;
            var token = _document.Structure.GetObject(reference)?.Data;
            return token is StreamToken stream
                ? new PdfStream(stream, _document.Structure)
                : token == null ? null : new PdfObject();
        }
    }

    public class PdfObject
    {
        public bool IsStream() => this is PdfStream;
    }

    public class PdfStream : PdfObject
    {
        private readonly StreamToken _token;
        private readonly Structure _structure;

        internal PdfStream(StreamToken token, Structure structure)
        {
            _token = token;
            _structure = structure;
        }

        /// <summary>The stream's bytes with its filters decoded.</summary>
        public byte[] GetBytes() => _token.Decode(_structure.FilterProvider, _structure.TokenScanner).ToArray();
    }
}
