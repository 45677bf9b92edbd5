/*
 * Pairs a user directory name with that user's two Bonjour registrations, one for each advertised
 * port.
 */
using Bonjour;

namespace CYREVODeviceServices
{
    internal class CYREVOPublishService
    {
        public string PublishName { get; set; }
        public DNSSDService PublishServiceCYREVOXmlRpc {get;set;}
        public DNSSDService PublishServiceCYREVOXfer { get; set; }
    }
}
