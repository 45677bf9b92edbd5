// Stand-in for the Windows Firewall COM types (NetFwTypeLib): the declarations the installer uses, no implementation.
namespace NetFwTypeLib
{
    /// <summary>
    /// Address scope of an authorized application.
    /// </summary>
    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL
    }

    /// <summary>
    /// IP version of an authorized application.
    /// </summary>
    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_ANY
    }

    /// <summary>
    /// Protocol of an open port (IP protocol numbers).
    /// </summary>
    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6
    }

    /// <summary>
    /// The firewall manager.
    /// </summary>
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    /// <summary>
    /// The local firewall policy.
    /// </summary>
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    /// <summary>
    /// A firewall profile.
    /// </summary>
    public interface INetFwProfile
    {
        INetFwAuthorizedApplications AuthorizedApplications { get; }
        INetFwOpenPorts GloballyOpenPorts { get; }
    }

    /// <summary>
    /// An application allowed through the firewall.
    /// </summary>
    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
        bool Enabled { get; set; }
    }

    /// <summary>
    /// The authorized applications of a profile.
    /// </summary>
    public interface INetFwAuthorizedApplications
    {
        void Add(INetFwAuthorizedApplication app);
    }

    /// <summary>
    /// A port opened in the firewall.
    /// </summary>
    public interface INetFwOpenPort
    {
        string Name { get; set; }
        int Port { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
    }

    /// <summary>
    /// The open ports of a profile.
    /// </summary>
    public interface INetFwOpenPorts
    {
        void Add(INetFwOpenPort port);
    }
}
