// What the file format tests share: the reader as the file connectors make it, and samples laid out by position.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Unity;

static class FileFormatSamples
{
    /// <summary>
    /// A reader made as the file connectors make it: by FileInvoiceReader from its configured type name, with its
    /// settings given as name and JSON value pairs.
    /// </summary>
    public static IInvoiceFileReader CreateReader(Type type, params string[] settings) =>
        Galsarix.Ics.Client.Files.FileInvoiceReader.CreateFileReader(new UnityContainer(), type.FullName + ", Galsarix.Ics.FileFormats", 1252,
            Enumerable.Range(0, settings.Length / 2).Select(i => new Galsarix.Ics.ServiceContracts.Property(settings[2 * i], settings[2 * i + 1])).ToArray());

    public static Stream In(string text) => new MemoryStream(Encoding.GetEncoding(1252).GetBytes(text));

    /// <summary>
    /// A fixed-width record of the length, with each text at its 1-based position.
    /// </summary>
    public static string Rec(int length, params object[] fields)
    {
        var chars = new string(' ', length).ToCharArray();
        for (var i = 0; i < fields.Length; i += 2)
            ((string)fields[i + 1]).CopyTo(0, chars, (int)fields[i] - 1, ((string)fields[i + 1]).Length);
        return new string(chars);
    }
}
