/*
 * Loads translated description, short name and message texts for attributes from the language
 * entries kept for the "tblAttribute" table. The shared base loader receives the table name, while
 * this class supplies each attribute's ID as its key and maps stored columns to properties.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class AttributeTranslationsLoader : LanguageEntryEntityTranslationsLoader<Attribute>
    {
        private const string EntityTableName = "tblAttribute";

        public AttributeTranslationsLoader(IEntityLanguageRepository entityLanguageRepository) 
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(Attribute attribute, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            // A column with no stored entries yields an empty list, not null.
            attribute.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Attrib_strDescription"]);
            attribute.ShortNameTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Attrib_strShortName"]);
            attribute.MessageTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Attrib_strMessage"]);
        }

        protected override string GetEntityKeyValue(Attribute attribute)
        {
            return attribute.ID;
        }
    }
}
