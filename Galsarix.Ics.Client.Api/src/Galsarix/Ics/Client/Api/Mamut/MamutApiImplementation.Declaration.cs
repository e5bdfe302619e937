using System.ServiceModel.Channels;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;
using log4net;
using System.Net.Http;
using Newtonsoft.Json;
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.Client.Api.Mamut
{
	public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings> 
	{
	}
}
