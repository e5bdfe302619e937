/*
 * Exposes the fields of a delivery start record as untrimmed substrings of the line, plus a ddMMyy
 * date read from positions 50–55.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class DeliveryStartRecord : DanishPaymentRecordWrapperBase
    {
        public DeliveryStartRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }

        public string DataSupplierCvrNumber
        {
            get
            {
                return this.GetValue(6, 13);
            }
        }
        public string SubSystem
        {
            get
            {
                return this.GetValue(14, 16);
            }
        }

        public string DataDeliveryType
        {
            get
            {
                return this.GetValue(17, 20);
            }
        }
        public string SerialNumber
        {
            get
            {
                return this.GetValue(21, 30);
            }
        }

        /// <summary>
        /// Parsed with the current culture through GetDate. A span that is not a valid ddMMyy value
        /// throws FormatException.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return this.GetDate(50, 55);
            }
        }

    }
}
