/*
 * Serializable root of the folder synchronization configuration file, holding the saved items in a
 * list that the constructor starts empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using log4net;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Core;

namespace Galsarix.Ics.Client.Files
{
    [DataContract]
    public class FolderSynchronizationSettings
    {
        public FolderSynchronizationSettings()
        {
            Items = new List<FolderSynchronizationItem>();
        }

        [DataMember]
        public List<FolderSynchronizationItem> Items { get; private set; }
    }
}
