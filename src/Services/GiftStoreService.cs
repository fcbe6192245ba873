/*
 * Lists the concession items the gift store can sell and returns the gift store cinema itself.
 * Which items are offered depends on the store's delivery methods: items with a shipping method
 * are always offered, while pickup-only items appear only when the store has a pickup delivery
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Services
{
    public class GiftStoreService : IGiftStoreService
    {
        private readonly ICinemaService _cinemaService;
        private readonly IConcessionItemService _concessionItemService;
        private readonly IDeliveryMethodRepository _deliveryMethodRepository;

        public GiftStoreService(ICinemaService cinemaService, IConcessionItemService concessionItemService, IDeliveryMethodRepository deliveryMethodRepository)
        {
            _cinemaService = cinemaService;
            _concessionItemService = concessionItemService;
            _deliveryMethodRepository = deliveryMethodRepository;
        }

        public IEnumerable<ConcessionItem> GetConcessionsForGeneralSales()
        {
            var cinema = _cinemaService.GetGiftStore();
            // With no gift store this returns an empty list, whereas GetGiftStoreCinema throws for
            // the same case.
            if (cinema == null) return Enumerable.Empty<ConcessionItem>();

            var deliveryMethods = _deliveryMethodRepository.GetByCinemaId(cinema.ID);

            // One pickup-capable delivery method is enough to admit pickup-only items.
            var giftShopAllowsPickup = deliveryMethods.Any(dm => dm.IsPickup);

            return _concessionItemService.GetAllConcessionsForCinema(cinema)
                .Where(ci =>
                    (giftShopAllowsPickup && ci.IsGiftShopPickupOnly) 
                    || ci.HasShippingMethod)
                .ToList();
        }

        public Cinema GetGiftStoreCinema()
        {
            var cinema = _cinemaService.GetGiftStore();
            if (cinema == null) throw new Exception("No Gift Store cinema defined");

            return cinema;
        }


    }
}
