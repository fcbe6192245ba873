using System;
using System.Collections.Generic;

namespace Calrevel.Connect
{
    /// <summary>
    /// Promotion whose day-of-week validity is supplied separately through SetValidDays.
    /// </summary>
    public class TicketPromotion
    {
        private Dictionary<string, bool> _validDays;

        public string CinemaId { get; set; }
        public string PromotionCode { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public DateTime? EffectiveFrom { get; set; }
        public DateTime? EffectiveTo { get; set; }
        public string TicketTypeCode { get; set; }
        public string Status { get; set; }
        public string FilmCode { get; set; }
        public string CardCoBrand { get; set; }
        public string CardBrand { get; set; }

        /// <summary>
        /// Check if the promotion is valid for a particular day of week. 
        /// </summary>
        public bool IsValidOn(DayOfWeek day)
        {
            // Keys are English day names from DayOfWeek.ToString; throws if SetValidDays was not
            // called or the day key is absent.
            return _validDays[day.ToString()];  
        }

        /// <summary>
        /// Injecting the valid days for the promotion
        /// </summary>
        /// <param name="validDays">Whether or not it is valid on a particular day.</param>
        public void SetValidDays(Dictionary<string, bool> validDays)
        {
            // Keeps the caller's dictionary, so later changes to it affect IsValidOn.
            _validDays = validDays;  
        }
    }
}
