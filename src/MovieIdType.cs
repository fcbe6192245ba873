/*
 * Kinds of movie identifier; Invalid is zero, so an unset value reads as Invalid.
 */
namespace Calrevel.Connect
{
    public enum MovieIdType
    {
        Invalid = 0,
        HOPK = 1,
        HOFilmCode = 2,
        MovieId = 3
    }
}
