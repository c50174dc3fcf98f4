// Stand-in for Fusion's HostMigrationToken.
namespace Fusion
{
    public class HostMigrationToken
    {
        public GameMode GameMode;
    }
}
