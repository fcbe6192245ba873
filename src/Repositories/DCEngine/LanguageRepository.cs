/*
 * Loads languages from tblLanguage through DCEngine, either all of them or one by its Lang_intCode
 * value. Both paths share GetLanguages, an iterator that runs the query and yields one Language
 * per row.
 */
using System;
using System.Linq;

using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class LanguageRepository : IReadOnlyRepository<Language>
    {
        private readonly Calrevel.Data.DCEngine _dcEngine;

        public LanguageRepository( Calrevel.Data.DCEngine dcEngine)
        {
            this._dcEngine = dcEngine;
        }
        
        public Language GetById(string id)
        {
            string sql = string.Format(@"SELECT * FROM tblLanguage
                                 WHERE Lang_intCode = {0}", Calrevel.Data.DCEngine.SQLServerStr(id));

            // GetLanguages is lazy, so the query runs only when SingleOrDefault enumerates it.
            // SingleOrDefault gives null when no row matches and throws InvalidOperationException
            // when more than one does.
            var languages = this.GetLanguages(sql);

            return languages.SingleOrDefault();
        }

        public IQueryable<Language> GetAll()
        {
            const string sql = "SELECT * FROM tblLanguage";

            var langQ = this.GetLanguages(sql);

            // The queryable wraps the lazy iterator, so the query runs, and can throw its load
            // exception, each time the result is enumerated rather than when GetAll is called.
            return langQ.AsQueryable();
        }

        private System.Collections.Generic.IEnumerable<Language> GetLanguages(string sql)
        {
            DCList data = null;
           if (!this._dcEngine.GetList(sql, ref data))
           {
                throw new Exception("Could not load Languages. Consult DCEngine error logs for details");
           }

           using (data)
           {
                while (data.MoveNext())
                {
                    yield return this.GetLanguage(data);
                }
           }
        }

        private Language GetLanguage(DCList data)
        {
            // The numeric code is turned into the string ID with ToString.
            Language language = new Language
                                    {
                                            ID = data.FieldValue("Lang_intCode").ToString(),
                                            FileName = (string)data.FieldValueNoNull("Lang_strINIFile"),
                                            IETFTag = (string)data.FieldValueNoNull("Lang_strIETF_Tag","")
                                    };

            return language;
        }

    }
}
