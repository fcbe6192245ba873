namespace Calrevel.Connect.SecurityBehaviours
{
    /// <summary>
    /// Whether the client's sales channel is enforced.
    /// </summary>
    public interface IEnforceSalesChannelBehaviour
    {
        bool HasAccess();
    }
}
