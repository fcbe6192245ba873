/*
 * Reads every film category from tblFilmCategory with a DCEngine reader and returns them as
 * FilmGenre objects, with the code as ID.
 */
using System.Linq;

using Calrevel.Data;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.DCEngine
{
    public class FilmGenreRepository : IGetAllRepository<FilmGenre>
    {
        private readonly Calrevel.Data.DCEngine _data;

        public FilmGenreRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IQueryable<FilmGenre> GetAll()
        {
            using (IDCDataReader reader = _data.OpenReader("SELECT FilmCat_strCode, FilmCat_strName, FilmCat_strDescription\r\n" +
                                "\t\t\t\t\t\t\t\tFROM tblFilmCategory"))
            {
                // The rows are copied into a list before the using block disposes the reader, so
                // the returned queryable does not depend on the open reader.
                return GetGenresFromDataList(reader);
            }
        }

        private static IQueryable<FilmGenre> GetGenresFromDataList(IDCDataReader reader)
        {
            var items = new System.Collections.Generic.List<FilmGenre>();
            while (reader.Read())
            {
                var item = new FilmGenre();
                item.ID = reader.GetString("FilmCat_strCode");
                // Name and Description pass null as the fallback argument; the ID read has none.
                item.Name = reader.GetString("FilmCat_strName", null);
                item.Description = reader.GetString("FilmCat_strDescription", null);

                items.Add(item);
            }

            return items.AsQueryable();
        }
    }
}
