/*
 * Gives typed, read-only access to the fields of an Autogiro amount-1 record by reading fixed
 * column ranges of the wrapped 80-character OcrRecord. OcrFileIterator creates it for service 1,
 * record type 30. OcrFile turns each one into an AutogiroTransaction, which a following amount-2
 * record can complete.
 */
using System;
using Galsarix.Ics.FileFormats.Ocr.Internals;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AutogiroAmount1RecordWrapper : OcrRecordWrapperBase, IAutogiroAmount1Record
    {
        public AutogiroAmount1RecordWrapper(OcrRecord record) : base(record)
        {
            
        }

        public int TransactionType
        {
            get
            {
                // Reads the same columns as the base TypeNumber header property.
                return Record.GetInt32(5, 6);
            }
        }

        public int TransactionNumber
        {
            get
            {
                return Record.GetInt32(9, 15);
            }
        }

        public DateTime DueDate
        {
            get
            {
                return Record.GetDate(16, 21);
            }
        }

        public string DebetAccountOrReference
        {
            get
            {
                return Record.GetString(22, 32);
            }
        }

        public string DebetAccount
        {
            get
            {
                // The stored value is returned only when it is all digits and its last character
                // equals the Modulus11 control digit computed over the characters before it. For
                // an 11-character value, the first 10 characters are checked against the 11th.
                // Anything else, including empty or non-numeric text or a wrong control digit,
                // gives null.
                var storedValue = DebetAccountOrReference;
                if (string.IsNullOrEmpty(storedValue) || !storedValue.IsNumber())
                {
                    return null;
                }

                var rawDebetAccount = storedValue.Substring(0, storedValue.Length - 1);
                var controlDigit = Modulus11.GetControlDigit(rawDebetAccount);
                if (rawDebetAccount + controlDigit == storedValue)
                {
                    return storedValue;
                }
                
                return null;
            }
        }

        public decimal Amount
        {
            get
            {
                return Record.GetAmount(33, 49);
            }
        }

        public string Kid
        {
            get
            {
                return Record.GetString(50, 74);
            }
        }
    }
}
