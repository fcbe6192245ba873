/*
 * Translates membership programs by gathering their activation and renewal concession items and
 * handing them to a concession item loader; programs carry no translated fields of their own here.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.TranslationLoaders
{
    public class MembershipProgramTranslationsLoader : IEntityTranslationsLoader<MembershipProgram>
    {
        private readonly IEntityTranslationsLoader<ConcessionItem> _concessionItemTranslationLoader;

        public MembershipProgramTranslationsLoader(IEntityTranslationsLoader<ConcessionItem> concessionItemTranslationLoader)
        {
            _concessionItemTranslationLoader = concessionItemTranslationLoader;
        }

        public void LoadLanguageForEntities(IEnumerable<MembershipProgram> entities)
        {
            IEnumerable<ConcessionItem> concessionItems = entities.SelectMany(mp => new[] { mp.ActivateConcessionItem, mp.RenewConcessionItem });
            // A program missing either item contributes nothing for it; a program with only a
            // renewal item passes one item.
            concessionItems = concessionItems.Where(item => item != null);

            _concessionItemTranslationLoader.LoadLanguageForEntities(concessionItems);
        }
    }
}
