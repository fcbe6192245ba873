/*
 * Carries one saved concession print stream, which ConcessionPrintRepository fills and matches to
 * concessions by item code and item sequence.
 */
namespace Calrevel.Connect
{
    public class ConcessionPrintStream
    {
        public int Id { get; set; }
        public int ItemSequence { get; set; }
        
        public string PrintStream { get; set; }
        public string DocumentType { get; set; }
        public string ItemCode { get; set; }
        public string CinemaId { get; set; }
    }
}
