/*
 * Works like its Version 1B base writer, except that six spaces are written in place of the debtor
 * number.
 */
namespace Galsarix.Ics.FileFormats
{
    using System.IO;

    
    public class IkasVersion1WithoutDebtorNumberFileWriter : DalnetecVersion1BFileWriter
    {
        protected override void WriteDebtorNumber(IVoucher voucher, StreamWriter writer)
        {
            writer.Write(new string(' ', 6));
        }
    }
}
