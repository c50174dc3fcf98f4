// Stand-in for Fusion's PlayerRef: a player number in the in-process session (0 = none).
namespace Fusion
{
    public struct PlayerRef : System.IEquatable<PlayerRef>, INetworkStruct
    {
        private int _id;

        public static PlayerRef None => default;

        public int PlayerId => _id;
        public int AsIndex => _id - 1;
        public int RawEncoded => _id;
        public bool IsNone => _id == 0;
        public bool IsRealPlayer => _id > 0;

        public static PlayerRef FromIndex(int index) => new PlayerRef { _id = index + 1 };
        public static PlayerRef FromEncoded(int encoded) => new PlayerRef { _id = encoded };

        public bool Equals(PlayerRef other) => _id == other._id;
        public override bool Equals(object obj) => obj is PlayerRef other && Equals(other);
        public override int GetHashCode() => _id;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a._id == b._id;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a._id != b._id;
        public override string ToString() => IsNone ? "[Player:None]" : $"[Player:{_id}]";
    }
}
