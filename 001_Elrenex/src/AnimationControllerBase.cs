using UnityEngine;

/// <summary>
/// Base class for animation controllers that handle character animations
/// </summary>
public class AnimationControllerBase : MonoBehaviour, IAnimatable
{
    /// <summary>
    /// Reference to the Animator component
    /// </summary>
    protected Animator animator;

    /// <summary>
    /// Get required components
    /// </summary>
    protected virtual void Awake()
    {
        // Looks only on this GameObject. Without an Animator, every method below does nothing and
        // IsPlaying returns false.
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Play the specified animation clip
    /// </summary>
    /// <param name="animationName">Name of the animation to play</param>
    public virtual void PlayAnimation(string animationName)
    {
        if (animator != null)
        {
            animator.Play(animationName);
        }
    }

    /// <summary>
    /// Set a float parameter in the animator
    /// </summary>
    /// <param name="parameterID">Hash ID of the parameter</param>
    /// <param name="value">Value to set</param>
    /// <param name="dampTime">Smoothing time</param>
    public virtual void SetAnimationFloat(int parameterID, float value, float dampTime = 0.1f)
    {
        if (animator != null)
        {
            // Damping moves toward the value only by this frame's delta time, so this must be
            // called every frame until the target is reached.
            animator.SetFloat(parameterID, value, dampTime, Time.deltaTime);
        }
    }

    /// <summary>
    /// Set a boolean parameter in the animator
    /// </summary>
    /// <param name="parameterID">Hash ID of the parameter</param>
    /// <param name="value">Value to set</param>
    public virtual void SetAnimationBool(int parameterID, bool value)
    {
        if (animator != null)
        {
            animator.SetBool(parameterID, value);
        }
    }
    
    /// <summary>
    /// Set an integer parameter in the animator
    /// </summary>
    /// <param name="parameterID">Hash ID of the parameter</param>
    /// <param name="value">Value to set</param>
    public virtual void SetAnimationInt(int parameterID, int value)
    {
        if (animator != null)
        {
            animator.SetInteger(parameterID, value);
        }
    }

    /// <summary>
    /// Stop animation by pausing it
    /// </summary>
    public virtual void StopAnimation()
    {
        if (animator != null)
        {
            // Pausing keeps the current state and time. Nothing stores the previous speed, so
            // resume with SetAnimationSpeed.
            animator.speed = 0f;
        }
    }

    /// <summary>
    /// Set animation speed
    /// </summary>
    public virtual void SetAnimationSpeed(float speed)
    {
        if (animator != null)
        {
            animator.speed = speed;
        }
    }

    /// <summary>
    /// Trigger an animation trigger parameter
    /// </summary>
    public virtual void SetAnimationTrigger(int parameterID)
    {
        if (animator != null)
        {
            animator.SetTrigger(parameterID);
        }
    }
    
    /// <summary>
    /// Check if the given animation is currently playing
    /// </summary>
    /// <param name="animationName">Name of the animation to check</param>
    /// <returns>True if the animation is playing, false otherwise</returns>
    public virtual bool IsPlaying(string animationName)
    {
        if (animator != null)
        {
            // Checks only layer 0 and the current state. During a transition, and in the same
            // frame as Play, the new state reports false.
            return animator.GetCurrentAnimatorStateInfo(0).IsName(animationName);
        }
        return false;
    }
}
