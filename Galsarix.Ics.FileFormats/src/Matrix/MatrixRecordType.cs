/*
 * Record type codes written into field 0 by each Matrix record's constructor.
 */
namespace Galsarix.Ics.FileFormats.Matrix
{
    // Includes only supported record types
    public class MatrixRecordType
    {
        public static int CustomerOrSupplier = 1000;
        public static int VoucherHeader = 100;
        public static int VoucherRecord = 110;
        public static int VoucherFooter = 199;
    }
}
