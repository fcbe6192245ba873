/*
 * Loader that does nothing, for entity types with no translations; the entities are never
 * enumerated.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.TranslationLoaders
{
    public class EmptyEntityTranslationsLoader<T> : IEntityTranslationsLoader<T>
    {
        public void LoadLanguageForEntities(IEnumerable<T> entities)
        {
        }
    }
}
