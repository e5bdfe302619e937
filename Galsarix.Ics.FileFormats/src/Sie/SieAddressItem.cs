/*
 * Emits the address record from an IAddress as the name, the street lines, the zip code followed
 * by the city, and an optional phone. The constructor rejects a null address.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieAddressItem : SieValuesItem
    {
        public SieAddressItem(IAddress address, string phone)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            Address = address;
            Phone = phone;
        }

        public override string Label
        {
            get
            {
                return "ADRESS";
            }
        }

        public IAddress Address { get; set; }

        public string Phone { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                yield return Address.Name;
                // Address2 is joined to Address1 through the Append helper, with ", " between
                // them.
                yield return Address.Address1.Append(Address.Address2, ", ", true);
                yield return Address.ZipCode + " " + Address.City;
                // An empty phone leaves out the value entirely, so the record then has three
                // values; Sie4IFileWriter always passes null.
                if (!string.IsNullOrEmpty(Phone))
                {
                    yield return Phone;
                }
            }
        }
    }
}
