/*
 * Kinds of environment setting, from lighting and weather through to effects.
 */
namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    public enum TypeEnvironment
    {
        LIGHTING,
        WEATHER,
        SKYBOX,
        POST_PROCESSING,
        FOG,
        TIME,
        EFFECT
    }
}
