/*
 * Describes a change to an existing tab, identified by cinema and tab code, where the card access
 * token is the only field that can change.
 */
using System;

namespace Calrevel.Connect.Services.Requests.Tabs
{
    public class UpdateTabRequest
    {
        public UpdateTabRequest(string cinemaId, string tabCode)
        {
            // Null or empty ids are rejected at construction, so CinemaId and TabCode are never
            // null or empty afterwards; whitespace-only values pass.
            if(string.IsNullOrEmpty(cinemaId))
            {
                throw new ArgumentException("A Cinema Id is requred to create a tab", "cinemaId");
            }
            if (string.IsNullOrEmpty(tabCode))
            {
                throw new ArgumentException("A Tab Code is requred to update a tab", "tabCode");
            }

            CinemaId = cinemaId;
            TabCode = tabCode;
        }

        public string CinemaId { get; private set; }
        public string TabCode { get; private set; }

        /// <summary>
        /// Null means leave the card as it is. A FieldUpdate whose NewValue is null, empty or
        /// whitespace means remove the card, and any other value means set it.
        /// </summary>
        public FieldUpdate<string> CardAccessToken { get; set; }

        public bool HasAnyFieldsToUpdate
        {
            get { return CardAccessToken != null; }
        }

        public bool IsRemovingCardOnTab
        {
            get { return CardAccessToken != null && string.IsNullOrWhiteSpace(CardAccessToken.NewValue); }
        }

        public bool IsUpdatingCardOnTab
        {
            get { return CardAccessToken != null && ! string.IsNullOrWhiteSpace(CardAccessToken.NewValue); }
        }
    }

    public class FieldUpdate<T>
    {
        public T NewValue { get; set; }
    }
}
