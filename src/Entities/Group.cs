using GalaSoft.MvvmLight;
using System;
using System.Xml.Serialization;

namespace Telnoto.FeedReader.Entities
{
    public class Group : ObservableObject
    {
        private string _name;

        [XmlElement("Id")]
        public Guid Id { get; set; }

        [XmlElement("Name")]
        public string Name
        {
            get { return _name; }
            // Set notifies bindings, so a rename shows at once in bound lists.
            set { Set(ref _name, value); }
        }
    }
}
