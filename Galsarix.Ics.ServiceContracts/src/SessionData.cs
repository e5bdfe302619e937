/*
 * Serializable session record that pairs an id with three keep-alive timing values. The full
 * constructor sets all four.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class SessionData
    {
        /// <summary>
        /// Leaves Id as Guid.Empty and all three intervals at TimeSpan.Zero.
        /// </summary>
        public SessionData()
        {
        }

        public SessionData(Guid id, TimeSpan keepAliveInterval, TimeSpan keepAliveIntervalWhenActive, TimeSpan increaseIntervalWhenInactive)
        {
            Id = id;
            KeepAliveInterval = keepAliveInterval;
            KeepAliveIntervalWhenActive = keepAliveIntervalWhenActive;
            IncreaseIntervalWhenInactive = increaseIntervalWhenInactive;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public TimeSpan KeepAliveInterval { get; set; }

        [DataMember]
        public TimeSpan KeepAliveIntervalWhenActive { get; set; }

        [DataMember]
        public TimeSpan IncreaseIntervalWhenInactive { get; set; }
    }
}
