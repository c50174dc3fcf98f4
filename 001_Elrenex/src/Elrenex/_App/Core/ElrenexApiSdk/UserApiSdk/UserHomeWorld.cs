namespace Elrenex._App.Core.ElrenexApiSdk.UserApiSdk
{
    /// <summary>The signed-in user's home world.</summary>
    public class UserHomeWorld
    {
        public string id;
        public string name;
    }
}
