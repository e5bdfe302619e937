/*
 * Declares internal contracts for payment data. IPaymentRecord exposes an amount, a date, a
 * reference and debtor identifiers. IDanishPaymentFileRecord extends IFixedFieldLengthLine with
 * format, record type, sequence and transaction codes.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice;

internal interface IPaymentRecord
{
    decimal Amount { get; }

    DateTime Date { get; }

    string Reference { get; }

    int DebtorGroupNumber { get; }

    string DebtorNumber { get; }
}

internal interface IDanishPaymentFileRecord : IFixedFieldLengthLine
{
    string FormatCode { get; }

    int RecordType { get; }

    int RecordOrSectionNumber { get; }

    int TransactionCode { get; }
}
