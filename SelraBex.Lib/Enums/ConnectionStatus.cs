/*
 * The reachability result of the startup check; None means it has not run yet.
 */
namespace SelraBex.Lib.Enums
{
    public enum ConnectionStatus
    {
        None,
        Connected,
        ProxyExists,
        NoConnection
    }
}
