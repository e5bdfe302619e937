/*
 * Posts one two-line transaction through the Mamut API as a smoke test and throws if the save does
 * not report success. The connection is created first, the transaction is initialised against it,
 * then its header fields are set and two lines are added, and only then is it saved.
 */
using System;
using System.ServiceModel;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using log4net;

#pragma warning disable SA1011 // Closing square brackets should be spaced correctly
#pragma warning disable SA1002 // Semicolons should be spaced correctly
#pragma warning disable SA1125 // Use shorthand for nullable types
namespace Galsarix.Ics.Client.Api.Mamut {
    public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings> {

        private static readonly ILog Log = LogManager.GetLogger(typeof(MamutApiImplementation));

        public void Test()
        {
            var connection = CreateConnection();
            var trans = CreateInstance(MamutApi.Trans);

            // The transaction is initialised on the connection before any header field or line is
            // set.
            trans.NewInit(connection);
            trans.regdate = DateTime.Today;
            trans.Data59 = 1;
            // Period is the current month number, from 1 to 12, and Accyear is the current year.
            trans.Period = DateTime.Now.Month;
            trans.Accyear = DateTime.Now.Year;  

            var firstLine = trans.Newline();
            firstLine.Accid = "1910";
            firstLine.Currencyid = 3;
            // This line's +100 and the second line's -100 sum to zero, so the two lines balance in
            // the same currency at the same rate.
            firstLine.Saldo = 100;
            firstLine.currencyrate = 7.5;
            firstLine.Data15 = 2;
            firstLine.Data57 = 1;

            var secondLine = trans.Newline();
            secondLine.Accid = "1930";
            secondLine.Currencyid = 3;
            secondLine.Saldo = -100;
            secondLine.currencyrate = 7.5;
            secondLine.Data15 = 1;
            secondLine.Data57 = 1;

            var result = trans.Save();
            // Any Save result other than 1 counts as failure, and the returned value goes into the
            // exception message.
            if (result != 1) {
                throw new Exception("Result was " + result);
            }
        }
    }

}
#pragma warning restore SA1125 // Use shorthand for nullable types
#pragma warning restore SA1002 // Semicolons should be spaced correctly
#pragma warning restore SA1011 // Closing square brackets should be spaced correctly
