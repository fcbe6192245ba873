/*
 * Declares loading language data for a batch of entities. The interface is contravariant, so a
 * loader for a base type also serves derived types.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.TranslationLoaders
{
    public interface IEntityTranslationsLoader<in TEntity>
    {
        void LoadLanguageForEntities(IEnumerable<TEntity> entities);
    }
}
