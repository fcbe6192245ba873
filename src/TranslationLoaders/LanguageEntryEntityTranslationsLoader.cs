/*
 * Base for loaders that attach translated text to entities. One table's language entries are read
 * in a single repository call. Then, for each entity, the entries under its key are grouped by
 * column and handed to the subclass, which maps the columns it chooses onto translation
 * properties. Subclasses supply the table name, each entity's key and the column mapping.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Language;

namespace Calrevel.Connect.TranslationLoaders
{
    public abstract class LanguageEntryEntityTranslationsLoader<TEntity> : IEntityTranslationsLoader<TEntity>
    {
        readonly string _entityTableName;
        readonly IEntityLanguageRepository _entityLanguageRepository;

        protected LanguageEntryEntityTranslationsLoader(string entityTableName,
                                                        IEntityLanguageRepository entityLanguageRepository)
        {
            _entityTableName = entityTableName;
            _entityLanguageRepository = entityLanguageRepository;
        }

        public virtual void LoadLanguageForEntities(IEnumerable<TEntity> entities)
        {
            var languageForEntity = _entityLanguageRepository.GetLanguageForEntityType(_entityTableName);
            // When the table has no entries at all, the entities are left untouched and the key
            // and mapping hooks are never called.
            if (!languageForEntity.Any())
                return;

            foreach (var entity in entities)
            {
                // This entity's entries are regrouped by column name so that subclasses can pick
                // them out by column.
                var entityLanguages = languageForEntity[GetEntityKeyValue(entity)];
                var languageForEntityByColumn = entityLanguages.ToLookup(l => l.ColumnName);
                LoadTranslationPropertiesForEntity(entity, languageForEntityByColumn);
            }
        }

        protected abstract string GetEntityKeyValue(TEntity entity);

        protected abstract void LoadTranslationPropertiesForEntity(TEntity entity,
                                                                   ILookup<string, EntityLanguageEntry> languageForEntityByColumn);

        /// <summary>
        /// Shared mapping from stored entries to translation objects, delegated to the common
        /// mapper.
        /// </summary>
        protected static ICollection<Translation> MapDbTranslationsToTranslations(IEnumerable<EntityLanguageEntry> dbEntityLanguages)
        {
            return LanguageEntyToTranslationMapper.MapDbTranslationsToTranslations(dbEntityLanguages);
        }
    
    }
}
