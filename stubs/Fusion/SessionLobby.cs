// Stand-in for Fusion's SessionLobby.
namespace Fusion
{
    public enum SessionLobby
    {
        Invalid,
        ClientServer,
        Shared,
        Custom
    }
}
