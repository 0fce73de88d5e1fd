using System;
using System.Xml.Serialization;

namespace Telnoto.FeedReader.Entities
{
    public class FeedUrl
    {
        [XmlElement("Url")]
        public string Url { get; set; }

        [XmlElement("GroupId")]
        public Guid GroupId { get; set; }
    }
}
