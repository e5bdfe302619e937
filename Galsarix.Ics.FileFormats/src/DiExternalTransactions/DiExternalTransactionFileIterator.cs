/*
 * Turns a text reader into a lazy sequence of typed records, one for each non-blank line. Each
 * line is wrapped in a generic record, and its register code and transaction code choose the typed
 * record class. Account-register 13 lines and transaction-register 04 lines are dropped, and any
 * other pair with no class throws NotImplementedException. Lines are read only while the sequence
 * is enumerated, and the reader is never rewound, so a second enumeration continues from where the
 * first stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionFileIterator : IEnumerable<DiExternalTransactionRecord>
	{
		/// <summary>
		/// The iterator neither checks this reader for null nor disposes it.
		/// </summary>
		private readonly TextReader _reader;

		public DiExternalTransactionFileIterator(TextReader reader)
		{
			_reader = reader;
		}

		public IEnumerator<DiExternalTransactionRecord> GetEnumerator()
		{
			string line;

			while ((line = this._reader.ReadLine()) != null)
			{
				// Lines of only whitespace are skipped before parsing, so blank lines anywhere in
				// the file are harmless.
				if (string.IsNullOrEmpty(line.Trim()))
				{
					continue;
				}

				var record = new DiExternalTransactionRecord(line);

				// Kontoregister hovedbok og reskontro

				if (record.RegisterCode == DiRegisterCode.KontoregisterHovedbokOgReskontro)
				{
					switch (record.TransactionCode)
					{
						// Transaction code 13 in the account register is accepted but yields no
						// record.
						case 13:
							continue;

						case 1:
							yield return new DiExternalTransactionAccount01Record(record);
							continue;

						case 2:
							yield return new DiExternalTransactionAccount02Record(record);
							continue;

						case 10:
							yield return new DiExternalTransactionAccount10Record(record);
							continue;

						case 11:
							yield return new DiExternalTransactionAccount11Record(record);
							continue;

						case 12:
							yield return new DiExternalTransactionAccount12Record(record);
							continue;

						case 20:
							yield return new DiExternalTransactionAccount20Record(record);
							continue;

						case 21:
							yield return new DiExternalTransactionAccount21Record(record);
							continue;

						case 22:
							yield return new DiExternalTransactionAccount22Record(record);
							continue;

						default:
							throw RecordTypeNotImplemented(record);
					}
				}

				// Transaksjonsregister Bilagsføringer

				if (record.RegisterCode == DiRegisterCode.TransaksjonsregisterBilagsføringer)
				{
					switch (record.TransactionCode)
					{
						// Transaction code 4 in the transaction register is accepted but yields no
						// record.
						case 4:
							continue;

						case 1:
							yield return new DiExternalTransaction01Record(record);
							continue;

						case 2:
							yield return new DiExternalTransaction02Record(record);
							continue;

						case 3:
							yield return new DiExternalTransaction03Record(record);
							continue;

						default:
							throw RecordTypeNotImplemented(record);
					}
				}

				// Unknown Register Code

				throw RecordTypeNotImplemented(record);
			}
		}

		/// <summary>
		/// Returns the exception instead of throwing it, leaving the caller to throw. The message
		/// shows the register code both as a number and as its enum name.
		/// </summary>
		private static Exception RecordTypeNotImplemented(DiExternalTransactionRecord record)
		{
			if (record == null)
			{
				throw new ArgumentNullException("record");
			}

			return new NotImplementedException("Register Code " + (int)record.RegisterCode + " " + record.RegisterCode + " and Transaction Code " + record.TransactionCode + " not implemented");
		}

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
