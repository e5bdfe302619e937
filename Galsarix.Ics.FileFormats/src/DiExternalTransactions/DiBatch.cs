/*
 * Holds one batch of a transaction file: its required 01 header record, fixed at construction, and
 * a transaction list that starts empty and is filled in by callers.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiBatch
	{
		public DiBatch(DiExternalTransaction01Record header)
		{
			if (header == null)
				throw new ArgumentNullException("header");

			Header = header;
			Transactions = new List<DiTransaction>();
		}

		public DiExternalTransaction01Record Header { get; private set; }

		public List<DiTransaction> Transactions { get; private set; }
	}
}
