namespace Calrevel.Connect.SecurityBehaviours
{
    /// <summary>
    /// Whether the client may read a cinema's server name.
    /// </summary>
    public interface IAllowAccessToCinemaServerNameBehaviour
    {
        bool HasAccess();
    }
}
