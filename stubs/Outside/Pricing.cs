// Stand-in for the maker's pricing platform client (Calrevel.PricingPlatform.PricingEngine): a plain
// in-memory price scheme service that answers from the price schemes it has been given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.PricingPlatform.PricingEngine
{
    public enum PriceSchemeResponseCode
    {
        PriceFound,
        PriceNotFound
    }

    public class PriceSchemeRequest
    {
        public string CinemaHopk { get; set; }
        public string ClientHopk { get; set; }
        public string FilmHopk { get; set; }
        public DateTime SessionDateTime { get; set; }
        public string TicketTypeHopk { get; set; }
        public string SessionId { get; set; }
        public IEnumerable<string> SessionAttributeHopks { get; set; }
    }

    public class PriceSchemePrice
    {
        public decimal DefaultPrice { get; set; }
        public decimal MaxServiceFee { get; set; }
        public int PricingSchemeId { get; set; }
    }

    public class PriceSchemeResponse
    {
        public PriceSchemeResponseCode ResponseCode { get; set; }
        public PriceSchemePrice Price { get; set; }
    }

    /// <summary>
    /// A contract price for a cinema, client, film and ticket type; a null film or attribute means
    /// any, and the validity dates (inclusive, null: open) bound the session time.
    /// </summary>
    public class PriceScheme
    {
        public string CinemaHopk { get; set; }
        public string ClientHopk { get; set; }
        public string FilmHopk { get; set; }
        public string TicketTypeHopk { get; set; }
        public string SessionAttributeHopk { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public PriceSchemePrice Price { get; set; }

        public bool Matches(PriceSchemeRequest request)
        {
            return CinemaHopk == request.CinemaHopk && ClientHopk == request.ClientHopk && TicketTypeHopk == request.TicketTypeHopk
                && (FilmHopk == null || FilmHopk == request.FilmHopk)
                && (SessionAttributeHopk == null || (request.SessionAttributeHopks ?? Enumerable.Empty<string>()).Contains(SessionAttributeHopk))
                && (!ValidFrom.HasValue || request.SessionDateTime >= ValidFrom.Value)
                && (!ValidTo.HasValue || request.SessionDateTime <= ValidTo.Value);
        }
    }

    public interface IPriceSchemeService
    {
        PriceSchemeResponse GetPriceSchemePrice(PriceSchemeRequest request);
    }

    /// <summary>
    /// Answers with the first added scheme that matches the request.
    /// </summary>
    public class PriceSchemeService : IPriceSchemeService
    {
        private readonly List<PriceScheme> _schemes = new List<PriceScheme>();

        public void AddPriceScheme(PriceScheme scheme)
        {
            lock (_schemes)
            {
                _schemes.Add(scheme);
            }
        }

        public PriceSchemeResponse GetPriceSchemePrice(PriceSchemeRequest request)
        {
            PriceScheme scheme;
            lock (_schemes)
            {
                scheme = _schemes.FirstOrDefault(s => s.Matches(request));
            }

            return scheme == null
                ? new PriceSchemeResponse { ResponseCode = PriceSchemeResponseCode.PriceNotFound }
                : new PriceSchemeResponse { ResponseCode = PriceSchemeResponseCode.PriceFound, Price = scheme.Price };
        }
    }
}
