// Stand-in for the maker's card wallet client (CardWalletClient, with the wallet card types it
// returns, in Calrevel.Connect.WebClient): a plain in-memory wallet of saved cards per loyalty
// member. One store serves every instance, as one wallet service would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.WebClient
{
    public enum UidStorageType
    {
        Token
    }

    public class WalletCard
    {
        public string AccessToken { get; set; }
        public string MaskedCardNumber { get; set; }
        public string CardExpiry { get; set; }
    }

    public class WalletCardToken
    {
        public string AccessToken { get; set; }
        public string CardPaymentToken { get; set; }
    }

    public class WalletAccessTokenInvalid : Exception
    {
        public WalletAccessTokenInvalid()
            : base("The card wallet access token is not valid.")
        {
        }
    }

    public class CardWalletClient
    {
        private static readonly object _lock = new object();
        private static readonly List<StoredCard> _cards = new List<StoredCard>();

        /// <summary>
        /// Saves a card in the member's wallet, as a payment that keeps the card would.
        /// </summary>
        public void AddCard(string memberId, WalletCard card, string cardPaymentToken)
        {
            if (string.IsNullOrEmpty(memberId) || card == null || string.IsNullOrEmpty(card.AccessToken))
            {
                throw new ArgumentException("A member id and a card with an access token are required.");
            }

            lock (_lock)
            {
                _cards.RemoveAll(c => c.Card.AccessToken == card.AccessToken);
                _cards.Add(new StoredCard { MemberId = memberId, Card = card, CardPaymentToken = cardPaymentToken });
            }
        }

        public IEnumerable<WalletCard> GetCards(string memberId, UidStorageType storageType)
        {
            lock (_lock)
            {
                return _cards.Where(c => c.MemberId == memberId).Select(c => c.Card).ToList();
            }
        }

        /// <summary>
        /// Null when no card has the access token.
        /// </summary>
        public WalletCard GetCardByAccessToken(string accessToken)
        {
            var stored = Find(accessToken);
            return stored == null ? null : stored.Card;
        }

        public WalletCardToken GetCardToken(string accessToken)
        {
            var stored = Find(accessToken);
            if (stored == null)
            {
                throw new WalletAccessTokenInvalid();
            }

            return new WalletCardToken { AccessToken = accessToken, CardPaymentToken = stored.CardPaymentToken };
        }

        /// <summary>
        /// False when no card has the access token, or it belongs to another member than the one
        /// given (null: any member).
        /// </summary>
        public bool RemoveCard(string accessToken, string memberId)
        {
            lock (_lock)
            {
                return _cards.RemoveAll(c => c.Card.AccessToken == accessToken && (memberId == null || c.MemberId == memberId)) > 0;
            }
        }

        private static StoredCard Find(string accessToken)
        {
            lock (_lock)
            {
                return _cards.FirstOrDefault(c => c.Card.AccessToken == accessToken);
            }
        }

        private class StoredCard
        {
            public string MemberId;
            public WalletCard Card;
            public string CardPaymentToken;
        }
    }
}
