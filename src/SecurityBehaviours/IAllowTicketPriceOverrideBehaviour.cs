namespace Calrevel.Connect.SecurityBehaviours
{
    /// <summary>
    /// Whether the client may override ticket prices.
    /// </summary>
    public interface IAllowTicketPriceOverrideBehaviour
    {
        bool HasAccess();
    }
}
