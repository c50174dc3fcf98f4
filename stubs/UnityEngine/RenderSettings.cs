// Stand-in for UnityEngine.RenderSettings: the scene's ambient light, fog and skybox (a blank default sky material) as plain values.
namespace UnityEngine
{
    /// <summary>
    /// These are plain static values shared by every scene, whereas in Unity they belong to the
    /// active scene.
    /// </summary>
    public sealed class RenderSettings : Object
    {
        public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; } = new Material((Shader)null) { name = "Default-Skybox" };
        public static Light sun { get; set; }
        public static Color subtractiveShadowColor { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }
}
