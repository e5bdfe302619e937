// Stand-in for the Visma Global SOAP web service "Service1Soap" (not the real service), hosted with WCF BasicHttpBinding.
// Usage: VismaGlobalSoap.exe http://127.0.0.1:<port>/Service1.asmx <folder>
// <folder>/logons.txt: accepted "server;client;bapi key;user;password" lines; <folder>/accounts.txt: the account numbers
// that batch lines may name. Each saved batch is written to <folder>/out/batch_<number>.txt, one line per batch line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace VismaGlobalSoap
{
    [ServiceContract(Namespace = "http://www.pcss.no/")]
    public interface IService1Soap
    {
        [OperationContract(Action = "http://www.pcss.no/GlobalLogon", ReplyAction = "*"), XmlSerializerFormat(SupportFaults = true)]
        string GlobalLogon(string Server, string Klient, string Bapi, string Bruker, string Passord);

        [OperationContract(Action = "http://www.pcss.no/GlobalLogoff", ReplyAction = "*"), XmlSerializerFormat(SupportFaults = true)]
        string GlobalLogoff();

        [OperationContract(Action = "http://www.pcss.no/CreateBatch", ReplyAction = "*"), XmlSerializerFormat(SupportFaults = true)]
        object CreateBatch(string PostingDate);

        [OperationContract(Action = "http://www.pcss.no/WriteBatchLine", ReplyAction = "*"), XmlSerializerFormat(SupportFaults = true)]
        object WriteBatchLine(string BatchNo, string EntryDate, string VoucherNo, string VoucherDate, string VoucherTypeNo, string VoucherText, string DepNo, string ProjectNo, string DebitAccountNo, string CreditAccountNo, string VatCode, string CurrencyNo, string ExchangeRate, string ExchangeAmount, string Amount, string ContraEntryNo, string DueDate, string ContraEntryChainNo, string Quantity, string Kid, string TaxClass, string SLAccount, string SuppliersInvoiceNo, string RemittanceProfileNo, string ProductNo, string EmployeeNo, string ExtraCostUnitINo, string ExtraCostUnitIINo, string ExtraCostUnitIIINo, string ExtraCostUnitIVNo, string RefID);

        [OperationContract(Action = "http://www.pcss.no/SaveBatch", ReplyAction = "*"), XmlSerializerFormat(SupportFaults = true)]
        object SaveBatch();

        [OperationContract(Action = "http://www.pcss.no/UpdateBatch", ReplyAction = "*"), XmlSerializerFormat(SupportFaults = true)]
        object UpdateBatch(int BatchNo);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class Service1Soap : IService1Soap
    {
        private readonly string _folder;
        private bool _loggedOn;
        private int _batchNumber;
        private List<string> _lines;

        public Service1Soap(string folder)
        {
            _folder = folder;
        }

        public string GlobalLogon(string Server, string Klient, string Bapi, string Bruker, string Passord)
        {
            _loggedOn = File.ReadAllLines(Path.Combine(_folder, "logons.txt")).Contains(string.Join(";", Server, Klient, Bapi, Bruker, Passord));
            return Log("GlobalLogon " + Klient + " " + Bruker, _loggedOn ? "Returkode: 0" : "Returkode: 1");
        }

        public string GlobalLogoff()
        {
            _loggedOn = false;
            return Log("GlobalLogoff", "Returkode: 0");
        }

        public object CreateBatch(string PostingDate)
        {
            if (!_loggedOn) return Log("CreateBatch", "Ikke logget på");
            _batchNumber = Directory.Exists(Path.Combine(_folder, "out")) ? Directory.GetFiles(Path.Combine(_folder, "out"), "batch_*.txt").Length + 1 : 1;
            _lines = new List<string>();
            return Log("CreateBatch " + PostingDate, _batchNumber);
        }

        public object WriteBatchLine(string BatchNo, string EntryDate, string VoucherNo, string VoucherDate, string VoucherTypeNo, string VoucherText, string DepNo, string ProjectNo, string DebitAccountNo, string CreditAccountNo, string VatCode, string CurrencyNo, string ExchangeRate, string ExchangeAmount, string Amount, string ContraEntryNo, string DueDate, string ContraEntryChainNo, string Quantity, string Kid, string TaxClass, string SLAccount, string SuppliersInvoiceNo, string RemittanceProfileNo, string ProductNo, string EmployeeNo, string ExtraCostUnitINo, string ExtraCostUnitIINo, string ExtraCostUnitIIINo, string ExtraCostUnitIVNo, string RefID)
        {
            if (_lines == null || BatchNo != _batchNumber.ToString()) return Log("WriteBatchLine", "Ukjent bunt " + BatchNo);
            var accounts = File.ReadAllLines(Path.Combine(_folder, "accounts.txt"));
            var account = DebitAccountNo ?? CreditAccountNo;
            if (account != null && !accounts.Contains(account)) return Log("WriteBatchLine " + VoucherNo, "Ukjent konto " + account);
            _lines.Add(string.Join(";", VoucherNo, VoucherDate, VoucherTypeNo, VoucherText, DebitAccountNo, CreditAccountNo, VatCode, CurrencyNo, Amount, ContraEntryNo, DueDate, Kid));
            return Log("WriteBatchLine " + VoucherNo, "Resultat: 0");
        }

        public object SaveBatch()
        {
            if (_lines == null) return Log("SaveBatch", "Resultat: 1");
            Directory.CreateDirectory(Path.Combine(_folder, "out"));
            File.WriteAllLines(Path.Combine(_folder, "out", "batch_" + _batchNumber + ".txt"), _lines);
            _lines = null;
            return Log("SaveBatch " + _batchNumber, "Resultat: 0");
        }

        public object UpdateBatch(int BatchNo)
        {
            return Log("UpdateBatch " + BatchNo, File.Exists(Path.Combine(_folder, "out", "batch_" + BatchNo + ".txt")) ? "" : "Ukjent bunt " + BatchNo);
        }

        private static T Log<T>(string call, T answer)
        {
            Console.WriteLine(call + " -> " + answer);
            return answer;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new ServiceHost(new Service1Soap(args[1]));
            host.AddServiceEndpoint(typeof(IService1Soap), new BasicHttpBinding(), new Uri(args[0]));
            host.Open();
            Console.WriteLine("VismaGlobalSoap listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
