/*
 * Links a cinema session to one area category; setters are internal to the assembly.
 */
namespace Calrevel.Connect
{
    public class SessionAreaCategory
    {
        public string CinemaId { get; internal set; }

        public string SessionId { get; internal set; }

        public string AreaCategoryCode { get; internal set; }

        public bool IsAllocatedSeating { get; internal set; }
    }
}
