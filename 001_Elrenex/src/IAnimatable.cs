/// <summary>
/// Contract for playing, stopping and querying animations by name and for setting animator
/// parameters by integer ID.
/// </summary>
public interface IAnimatable
{
    void PlayAnimation(string animationName);
    void SetAnimationFloat(int parameterID, float value, float dampTime);
    void SetAnimationBool(int parameterID, bool value);
    void SetAnimationInt(int parameterID, int value);
    void StopAnimation();
    void SetAnimationSpeed(float speed);
    bool IsPlaying(string animationName);
}
