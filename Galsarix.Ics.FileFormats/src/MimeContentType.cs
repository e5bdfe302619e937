/*
 * Maps a file name's extension to a MIME content type string and throws for a missing or
 * unrecognized extension.
 */
using Galsarix.Ics.Library;
using System;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public static class MimeContentType
    {
        public static string GetContentType(string fileName)
        {
            // The extension is lowercased and its dot removed, so "Report.XLSX" yields xlsx. A
            // name without an extension, or a null name, leaves an empty string and throws below.
            var ext = (Path.GetExtension(fileName) ?? "").ToLower().TrimStart('.');

            if (string.IsNullOrEmpty(ext))
                throw new Exception("Failed to get extension from file name " + fileName);

            if (ext == "csv")
                return "text/csv";

            if (ext == "txt")
                return "text/plain";

            if (ext == "xls")
                return "application/vnd.ms-excel";

            if (ext == "xlsx")
                return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

            if (ext == "pdf")
                return "application/pdf";

            if (ext == "xml")
                return "text/xml";

            if (ext == "ocr"
                || ext == "nda"
                || ext == "bbs")
                return "application/octet-stream";

            if (ext == "sgf" || ext == "sgk")
                return "text/plain";

            if (ext == "si")
                return "text/plain";

            if (ext == "json")
                return "application/json";

            // An extension that IsNumber accepts is treated as plain text.
            if (ext.IsNumber())
                return "text/plain";

            if (ext == "dat"
                || ext == "edi")
                return "application/octet-stream";

            if (ext == "zip")
                return "application/zip";

            if (ext == "mbx")
                return "text/plain";

            if (ext == "jpg")
                return "image/jpeg";

            // Any extension not listed above is rejected rather than given a generic type.
            throw new Exception("Unknown file extension " + ext);
        }
    }
}
