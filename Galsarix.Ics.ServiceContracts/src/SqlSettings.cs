/*
 * Base settings for systems reached through a connection string. It holds a command timeout,
 * object owner, start date, a filter and three criteria strings. Every member is optional, and
 * because CommandTimeout and StartDate are nullable, an unset value stays distinct from zero or a
 * real date.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class SqlSettings : SystemSettings
    {
        [DataMember]
        public string? ConnectionString { get; set; }

        [DataMember]
        public int? CommandTimeout { get; set; }

        [DataMember]
        public string? ObjectOwner { get; set; }

        [DataMember]
        public DateTime? StartDate { get; set; }

        [DataMember]
        public string? SqlFilter { get; set; }

        [DataMember]
        public string? CashInvoiceCriteria { get; set; }

        [DataMember]
        public string? NoInvoiceMonitoringCriteria { get; set; }

        [DataMember]
        public string? NoDebtorMonitoringCriteria { get; set; }
    }
}
