namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>Where an outbound event message goes: a target object, the objects inside a trigger sphere, or the local player.</summary>
    public enum EventMsgTargetType
    {
        Target,
        Trigger,
        Player
    }
}
