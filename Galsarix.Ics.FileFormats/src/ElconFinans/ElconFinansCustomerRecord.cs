using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.ElconFinans
{
	//BOKSTAV 					POSITION 	F R ?? T
	//Kravtype 					1 1 J N
	//Postens aktiva status 	2 1 J N
	//Postens industriella id 	3 7 J N
	//Postens indl.id.bokslk 	10 18 J N
	//Debitorens namn1 			30 64 J N
	//Debitorens namn2 			110 64 N N
	//Debitorens namn3 			184 26 N N
	//Debitorens orgnr 			19 29 J N
	//debitorens adress1 		85 34 J N
	//debitorens adress2 		123 34 N N
	//debitorens adress3 		172 24 N N
	//debitorens adress4 		210 34 N N
	//Debitorens postnr 		115 4 J J
	//Debitorens postort1 		119 24 J N
	//Debitorens postort2 		143 12 N N
	//Debitorens land1 			174 20 N N
	//Debitorens land2 			194 2 N N
	class ElconFinansCustomerRecord : ElconFinansRecord, IDebtor
    {
		private IAddress _address;
		
		/// <summary>
		/// Only type-K records of length 214 or 249 are accepted; the longer form adds the second
		/// address line.
		/// </summary>
		public ElconFinansCustomerRecord(string record) : base(record)
        {
			if (string.IsNullOrEmpty(record)) throw new ArgumentNullException(nameof(record));
			if (record[0] != 'K') throw new Exception("Invalid customer record (invalid record type " + record[0]);

			if (record.Length != 214 && record.Length != 249)
			{
				throw new Exception("Invalid customer record (" + record.Length + ")");
			}
		}

		/// <summary>
		/// Leading zeros are stripped, so "000004711" becomes "4711".
		/// </summary>
		public string Number => GetField(10, 18).TrimStart('0');
		public string Name => GetField(30, 64);
		public string Phone => null;
		public string OrganisationNumber
		{
			get
			{
				var number = GetField(19, 29);
				// An all-zero or empty number counts as absent and gives null, while other values
				// keep their leading zeros.
				return string.IsNullOrEmpty((number ?? "").TrimStart('0')) ? null : number;
			}
		}

		public string Title => null;
		public string FirstName => null;
		public string LastName => null;

		public IAddress Address
		{
			get
			{
				// The address is built once on first access and then reused.
				_address ??= new Address
				{
					Address1 = GetField(85, 114),
					Address2 = Record.Length >= 249 ? GetField(210, 248) : null,
					ZipCode = GetField(115, 118),
					City = GetField(119, 143),
					Country = GetField(174, 193),
					CountryCode = GetField(194, 195)
				};
			
				return _address;
			}
		}

		public string CellPhone => null;
		public string PersonNumber => null;
		public string Email => null;
		public string PrivatePhone => null;
		public string CustomerGroup => null;
		public bool? NoMonitoring => null;
		public string DebtorReference => null;
		IReadOnlyDictionary<string, string> IDebtor.Properties => null;
    }
}
