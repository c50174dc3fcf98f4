namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>
    /// Describes the environment to authenticate against
    /// </summary>
    public enum Env { Testing, Staging, Production, Dev }

    /// <summary>
    /// Defines the storage mode for authentication tokens.
    /// </summary>
    public enum TokenStorageMode
    {
        /// <summary>
        /// Tokens are stored persistently in LocalStorage. They will persist across application restarts.
        /// </summary>
        LocalStorage,

        /// <summary>
        /// Tokens are stored only for the current session. They will not persist once the application closes.
        /// </summary>
        SessionStorage,

        /// <summary>
        /// (DEMO ONLY) Tokens are stored in a way that simulates the StageLight architecture.
        /// </summary>
        DemoSimulatorStagelight,

        /// <summary>
        /// Tokens are stored in PlayerPrefs. They persist across application restarts.
        /// </summary>
        PlayerPrefs
    }
}
