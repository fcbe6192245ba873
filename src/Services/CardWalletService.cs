namespace Calrevel.Connect.Services
{
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.WebClient;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;

using Order = Calrevel.Connect.Order;

/// <summary>
/// This class provides various services around using a loyalty memmers card wallet for payment.
/// </summary>
public class CardWalletService : ICardWalletService
{
    private readonly ILoyaltyPaymentSettings _loyaltyPaymentSettings;

    private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;

    private readonly ILogger _logger;

    private readonly CardWalletClient _cardWalletClient;

    /// <summary>
    /// Initializes a new instance of the CardWalletService class.
    /// </summary>
    /// <param name="loyaltyPaymentSettings">The loyalty payment settings</param>
    /// <param name="databaseConnectionIdentifiers">The database connection information</param>
    /// <param name="logger">The logger</param>
    /// <param name="cardWalletClient">The card wallet client</param>
    public CardWalletService(ILoyaltyPaymentSettings loyaltyPaymentSettings, IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, ILogger logger, CardWalletClient cardWalletClient)
    {
        this._loyaltyPaymentSettings = loyaltyPaymentSettings;
        this._databaseConnectionIdentifiers = databaseConnectionIdentifiers;
        this._logger = logger;
        this._cardWalletClient = cardWalletClient;
    }

    /// <summary>
    /// Returns the card wallets that are available for the order.
    /// If an exception occurs, the exception is logged and an empty enumeration is returned.
    /// </summary>
    /// <param name="order">The order</param>
    /// <returns>The card wallets that are available for the order</returns>
    public IEnumerable<WalletCard> GetCardWalletsForOrder(Order order)
    {
        // A null order is a caller error, but a disabled wallet feature or an anonymous order just
        // yields no cards.
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }

        if (!this._loyaltyPaymentSettings.AllowCardWalletPayments)
        {
            return Enumerable.Empty<WalletCard>();
        }

        if (order.LoyaltyMember == null)
        {
            return Enumerable.Empty<WalletCard>();
        }

        var calrevelWebOrder = GetWebClientOrder(order);

        // A required secure login is logged and treated as an empty wallet instead of failing the
        // order flow.
        try
        {
            return calrevelWebOrder.GetCardWallet();
        }
        catch (SecureLoyaltyLoginRequiredException ex)
        {
            this._logger.LogException(ex);
            return Enumerable.Empty<WalletCard>();
        }
    }

    /// <summary>
    /// Returns a card wallet entry corresponding to the provided access token held against the given member.
    /// </summary>
    /// <param name="loyaltyMember">The loyalty member that owns the wallet</param>
    /// <param name="cardAccessToken">The card access token</param>
    /// <returns>The card wallet entry</returns>
    /// <exception cref="WalletAccessTokenInvalid">The card details could not be retrieved from the card wallet</exception>
    /// <exception cref="SecureLoyaltyLoginRequiredException">Loyalty secure login required</exception>
    public WalletCard GetLoyaltyMembersCardWalletByToken(LoyaltyMember loyaltyMember, string cardAccessToken)
    {
        // A missing member is reported as a login requirement, matching the exception other wallet
        // calls raise.
        if (loyaltyMember == null)
        {
            throw new SecureLoyaltyLoginRequiredException(
                "To use a card wallet, a loyalty member must be validated using their login and password");
        }

        var wallet = GetCardWalletsForLoyaltyMember(loyaltyMember);

        // The search compares the stored token with Equals, so the match is exact and
        // case-sensitive, and a card with a null token would throw.
        var card = wallet.FirstOrDefault(walletCard => walletCard.AccessToken.Equals(cardAccessToken));
        // An empty wallet, which includes disabled wallet payments or a required login, also ends
        // here and reports the token as invalid.
        if (card == null)
        {
            throw new WalletAccessTokenInvalid();
        }

        return card;
    }

    /// <summary>
    /// Returns whether a card wallet entry corresponding to the provided access token held against the given member is available.
    /// </summary>
    /// <param name="loyaltyMember">The loyalty member that owns the wallet</param>
    /// <param name="cardAccessToken">The card access token</param>
    /// <returns>Whether a card wallet entry corresponding to the provided access token held against the given member is available.</returns>
    public bool IsCardWalletAvailableForLoyaltyMember(LoyaltyMember loyaltyMember,
                                                           string cardAccessToken)
    {
        // Unlike the token lookup, a missing member gives false instead of an exception.
        if (loyaltyMember == null)
        {
            return false;
        }

        var wallet = GetCardWalletsForLoyaltyMember(loyaltyMember);

        var card = wallet.FirstOrDefault(walletCard => walletCard.AccessToken.Equals(cardAccessToken));
        return !(card == null);
    }

    /// <summary>
    /// Returns a card wallet entry corresponding to the provided token.
    /// </summary>
    /// <param name="cardToken">The card token</param>
    /// <returns>The card wallet entry</returns>
    public WalletCard GetCardByToken(string cardToken)
    {
        if (cardToken == null)
        {
            throw new ArgumentNullException("cardToken");
        }

        var cardWalletData = this._cardWalletClient.GetCardByAccessToken(cardToken);
        return cardWalletData;
    }

    /// <summary>
    /// Returns the card payment token for a given card.
    /// </summary>
    /// <param name="cardAccessToken">The access token of the card for which we want the payment token</param>
    /// <returns>The card payment token</returns>
    public string GetCardPaymentToken(string cardAccessToken)
    {
        if (cardAccessToken == null)
        {
            throw new ArgumentNullException("cardAccessToken");
        }

        var cardWalletData = this._cardWalletClient.GetCardToken(cardAccessToken);
        return cardWalletData.CardPaymentToken;
    }

    /// <summary>
    /// Removes a specified card from the users wallet.
    /// </summary>
    /// <param name="card">The card to be removed</param>
    /// <exception cref="ArgumentNullException">Argument card is null</exception>
    /// <exception cref="Exception">An exception occurred while attempting to remove the card from the wallet</exception>
    public void RemoveCardFromWallet(WalletCard card)
    {
        if (card == null)
        {
            throw new ArgumentNullException("card");
        }

        // A false result from the client is turned into an exception that carries the access
        // token.
        if (!this._cardWalletClient.RemoveCard(card.AccessToken, null))
        {
            throw new Exception(string.Format("Unable to remove card wallet entry with access token: {0}.", card.AccessToken));
        }
    }

    private Calrevel.Connect.WebClient.Order GetWebClientOrder(Order order)
    {
        string outcome = null;
        // The outcome string is filled by the constructor through the ref argument and is included
        // in the error if no order is returned.
        var webOrder = new Calrevel.Connect.WebClient.Order(order.UserSessionId, this._databaseConnectionIdentifiers.AppId,
                                      ref outcome, false);

        if (webOrder == null)
        {
            throw new Exception(string.Format("Could not load order. Outcome: {0}", outcome));
        }

        return webOrder;
    }

    private IEnumerable<WalletCard> GetCardWalletsForLoyaltyMember(LoyaltyMember loyaltyMember)
    {
        if (loyaltyMember == null)
        {
            throw new ArgumentNullException("loyaltyMember");
        }

        // When wallet payments are disabled, the wallet client is never called.
        if (!this._loyaltyPaymentSettings.AllowCardWalletPayments)
        {
            return Enumerable.Empty<WalletCard>();
        }

        try
        {
            var cards = this._cardWalletClient.GetCards(loyaltyMember.MemberID, UidStorageType.Token);
            return cards;
        }
        catch (SecureLoyaltyLoginRequiredException ex)
        {
            this._logger.LogException(ex);
            return Enumerable.Empty<WalletCard>();
        }
    }
}
}
