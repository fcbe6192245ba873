/*
 * Translates orders by collecting all concessions and all tickets across every order and passing
 * each set to its own loader, concessions first and then tickets. Orders carry no translated
 * fields of their own here.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.TranslationLoaders.Order
{
    public class OrderTranslationsLoader : IEntityTranslationsLoader<Calrevel.Connect.Order>
    {
        private readonly IEntityTranslationsLoader<Concession> _concessionsTranslationsLoader;
        private readonly IEntityTranslationsLoader<Ticket> _ticketTranslationsLoader;

        public OrderTranslationsLoader(IEntityTranslationsLoader<Concession> concessionsTranslationsLoader, IEntityTranslationsLoader<Ticket> ticketTranslationsLoader)
        {
            _concessionsTranslationsLoader = concessionsTranslationsLoader;
            _ticketTranslationsLoader = ticketTranslationsLoader;
        }

        public void LoadLanguageForEntities(IEnumerable<Calrevel.Connect.Order> entities)
        {
            // SelectMany is deferred, so the orders are walked again by each nested loader when it
            // reads its input.
            _concessionsTranslationsLoader.LoadLanguageForEntities(entities.SelectMany(o => o.AllConcessions));
            _ticketTranslationsLoader.LoadLanguageForEntities(entities.SelectMany(o => o.AllTickets));
        }
    }
}
