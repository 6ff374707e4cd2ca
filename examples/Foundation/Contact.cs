using System;
using System.Runtime.Serialization;
using Welrero.CommunicationCentre.Foundation;

namespace FoundationExample
{
    /// <summary>
    /// A small business object: a contact with a name and an e-mail address, mapped onto the table
    /// Contact by MappingSchema.xml.
    /// </summary>
    [Serializable]
    public class Contact : BusinessObject
    {
        private string _name;
        private string _email;

        public Contact()
        {
        }

        protected Contact(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged("Email");
                }
            }
        }
    }
}
