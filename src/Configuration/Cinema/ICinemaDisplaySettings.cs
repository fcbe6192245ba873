/*
 * Holds one cinema display flag, IncludeCinOperatorSite.
 */
namespace Calrevel.Connect.Configuration.Cinema
{
    public interface ICinemaDisplaySettings
    {
        bool IncludeCinOperatorSite { get; }
    }
}
