/*
 * Root object for posting voucher batches. It carries a header, a status and the batches, and
 * reports its relative endpoint through GetRelativeApiEndpoint.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness
{
    [System.Xml.Serialization.XmlRootAttribute("Batchinfo", Namespace = "")]
    [Serializable]
    public class VitariConnectBatchinfoRoot : IVitariConnectApiObject
    {
        /// <summary>
        /// XmlSerializer never writes constants, so the endpoint never appears in the XML.
        /// </summary>
        [XmlIgnore]
        public const string ApiEndpoint = "Voucher.svc/PostVoucherBatch";

        [System.Xml.Serialization.XmlElementAttribute("Header")]
        public VitariConnectXmlHeader Header { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Status")]
        public VitariConnectStatus Status { get; set; }

        /// <summary>
        /// Each batch becomes a Batch element directly under Batchinfo, with no wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Batch")]
        public List<VitariConnectBatch> Batch { get; set; }

        public string GetRelativeApiEndpoint()
        {
            return ApiEndpoint;
        }
    }
}
