/*
 * Contract to apply a material effect command or stop one, each returning a bool.
 */
namespace Elrenex.GPUInstancing
{
    public interface IMaterialEffectHandler
    {
        bool Apply(MaterialEffectRuntimeState state, in MaterialEffectCommand command);
        bool ApplyStop(MaterialEffectRuntimeState state);
    }
}
