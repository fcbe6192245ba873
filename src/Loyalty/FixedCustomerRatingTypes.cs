/*
 * Fixed rating type names, Film and Trailer, held as string constants.
 */
namespace Calrevel.Connect.Loyalty
{
    public class FixedCustomerRatingTypes
    {
        public const string Film = "Film";
        public const string Trailer = "Trailer";
    }

}
