// Stand-in for Apple's Bonjour DNS-SD COM library: keeps registrations in memory and reports each one.
using System.Collections.Generic;

namespace Bonjour
{
    /// <summary>
    /// Flags passed to and reported by DNS-SD calls.
    /// </summary>
    public enum DNSSDFlags
    {
        kDNSSDFlagsNone = 0
    }

    /// <summary>
    /// Signature of the ServiceRegistered event.
    /// </summary>
    public delegate void ServiceRegisteredEventHandler(DNSSDService service, DNSSDFlags flags, string name, string regType, string domain);

    /// <summary>
    /// Receives the results of DNS-SD calls.
    /// </summary>
    public class DNSSDEventManager
    {
        /// <summary>
        /// Raised once a service has been registered.
        /// </summary>
        public event ServiceRegisteredEventHandler ServiceRegistered;

        internal void OnServiceRegistered(DNSSDService service, DNSSDFlags flags, string name, string regType, string domain)
        {
            if (ServiceRegistered != null)
            {
                ServiceRegistered(service, flags, name, regType, domain);
            }
        }
    }

    /// <summary>
    /// A DNS-SD operation; Register gives one registration, which Stop withdraws.
    /// </summary>
    public class DNSSDService
    {
        /// <summary>
        /// The registrations in force in this process.
        /// </summary>
        public static readonly List<DNSSDService> Registrations = new List<DNSSDService>();

        /// <summary>
        /// Instance name of a registration.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Port of a registration.
        /// </summary>
        public ushort Port { get; private set; }

        /// <summary>
        /// Registers a service instance (domain "local." when none is given) and raises
        /// ServiceRegistered on the event manager.
        /// </summary>
        public DNSSDService Register(DNSSDFlags flags, uint ifIndex, string name, string regType, string domain, string host, ushort port, object record, DNSSDEventManager eventManager)
        {
            DNSSDService registration = new DNSSDService { Name = name, Port = port };
            lock (Registrations)
            {
                Registrations.Add(registration);
            }
            if (eventManager != null)
            {
                eventManager.OnServiceRegistered(registration, flags, name, regType, domain ?? "local.");
            }
            return registration;
        }

        /// <summary>
        /// Withdraws this registration.
        /// </summary>
        public void Stop()
        {
            lock (Registrations)
            {
                Registrations.Remove(this);
            }
        }
    }
}
