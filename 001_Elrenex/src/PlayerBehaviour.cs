using Fusion.Addons.KCC;
using Elrenex.Shared.Player.Input;
using UnityEngine;

/// <summary>
/// Lớp cơ sở cho hành vi nhân vật người chơi.
/// </summary>
public abstract class PlayerBehaviour : IMovable, IGravityAffected, ISetGravity
{
    protected Animator _animator;
    protected KCC _characterKCC;
    
    public void Move(Vector3 direction)
    {
        
    }

    public void Stop()
    {
    }

    public virtual void SetGravity(Vector3 gravity)
    {
    }

    /// <summary>
    /// Re-enables ISetGravity processors on the KCC; stages that suppress them must rely on this
    /// being called to restore them.
    /// </summary>
    public virtual void Execute(ISetGravity stage, KCC kcc, KCCData data)
    {
        kcc.SuppressProcessors<ISetGravity>(false);
    }
}
