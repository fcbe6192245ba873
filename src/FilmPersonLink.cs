/*
 * Links one film to one person in a role, and carries both IDs and the loaded objects.
 */
using System;
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
    public class FilmPersonLink : IIdentifiable
    {
        public string ID
        {
            // The ID is composed on every read and the setter discards input, e.g. "F1-P9-Actor".
            // A null part concatenates as empty, giving "F1-P9-". Role is not part of it.
            get { return FilmId + "-" + PersonId + "-" + _personType; }
            set { }
        }

        public string FilmId { get; set; }
        public Film Film { get; set; }

        public string PersonId { get; set; }
        public Person Person { get; set; }

        private string _personType;
        [Obsolete("Use instead the Role property")]
        public string PersonType
        {
            get { return _personType; }
            set { _personType = value; }
        }

        public FilmPersonRole Role { get; set; }
    }
}
