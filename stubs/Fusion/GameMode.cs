// Stand-in for Fusion's GameMode.
namespace Fusion
{
    public enum GameMode
    {
        Single = 1,
        Shared,
        Server,
        Host,
        Client,
        AutoHostOrClient
    }
}
