/*
 * Roles a person can hold on a film; Undefined is the default value.
 */
using Calrevel.Connect.Configuration.Cinema;

namespace Calrevel.Connect
{
    public enum FilmPersonRole
    {
        Undefined,
        Producer,
        Director,
        Actor
    }
}
