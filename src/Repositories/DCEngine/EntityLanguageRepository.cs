/*
 * Fetches the alternative-language texts for one table by joining stored values to their field
 * definitions, then groups the non-blank texts by the primary key of the row they translate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Data;


namespace Calrevel.Connect.Repositories.DCEngine
{
    public class EntityLanguageRepository : IEntityLanguageRepository
    {
        private readonly Data.DCEngine _dcEngine;

        public EntityLanguageRepository(Data.DCEngine dcEngine)
        {
            _dcEngine = dcEngine;
        }

        public ILookup<string, EntityLanguageEntry> GetLanguageForEntityType(string entityTableName)
        {
            // The table name passes through SQLServerStr before it is placed into the SQL text; it
            // is not sent as a parameter.
            var sql = string.Format(@"
SELECT
	ALV_vntPK,
	ALF_strField,
	IETF_Tag,
	ALV_strValue
FROM
	tblAltLanguageValue ALV
	INNER JOIN
	tblAltLanguageField ALF
	ON
		ALV.ALF_HOPK = ALF.HOPK
WHERE
	ALF_strTable = {0}", Data.DCEngine.SQLServerStr(entityTableName));

            using (var reader = _dcEngine.OpenReader(sql))
            {
                return GetLanguageFromReader(reader);
            }
        }

        private static ILookup<string, EntityLanguageEntry> GetLanguageFromReader(IDCDataReader reader)
        {
            var entityLanguage = new List<EntityLanguageEntry>();

            while (reader.Read())
            {
                var text = reader.GetString("ALV_strValue");

                // Rows whose text is null, empty or whitespace are skipped, so a row with no
                // usable translation adds no entry.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    var langEntry = new EntityLanguageEntry
                    {
                        PrimaryKeyValue = Convert.ToString(reader.GetValue("ALV_vntPK")),
                        ColumnName = reader.GetString("ALF_strField"),
                        LanguageTag = reader.GetString("IETF_Tag"),
                        Text = text
                    };
                    entityLanguage.Add(langEntry);
                }
            }

            // Entries with primary key value 5 for the columns Name and Description end up
            // together under the key "5", and a key with no entries yields an empty sequence.
            return entityLanguage.ToLookup(v => v.PrimaryKeyValue);
        }
    }
}
