/*
 * XmlSerializer data class for one participant of an order. It holds the employee number, status
 * and messages as text, plus planned and actual start and finish times.
 */
namespace Galsarix.Ics.FileFormats.Handyman {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderParticipant {

        public string EmployeeNo {
            get;
            set;
        }

        public string MainParticipant {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }

        public string MessageRead {
            get;
            set;
        }

        public string Status {
            get;
            set;
        }

        public System.DateTime StartDate {
            get;
            set;
        }

        public System.DateTime FinishDate {
            get;
            set;
        }

        /// <summary>
        /// Like the other dates here, this is a non-nullable DateTime, so a missing element leaves
        /// DateTime.MinValue rather than null.
        /// </summary>
        public System.DateTime RealStartDate {
            get;
            set;
        }

        public string ReasonToRejectId {
            get;
            set;
        }

        public string ReasonToRejectText {
            get;
            set;
        }
    }
}
