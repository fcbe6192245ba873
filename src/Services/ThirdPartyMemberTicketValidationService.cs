/*
 * Validates third-party member tickets against the sales server for the request's cinema. The
 * request and each ticket are checked first. Tickets are then merged by card number and ticket
 * type, and the merged set is sent with the session, language tag and partial-approval flag. When
 * the server approves, any fixed-price ticket whose override differs from the approved price turns
 * the whole result into a rejection. Otherwise the server's answer is mapped to the response type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.SalesServerClient;
using Calrevel.Connect.ThirdPartyMemberTickets;
using visVSSProxy.ThirdPartyMemberTickets;

namespace Calrevel.Connect.Services
{
    public class ThirdPartyMemberTicketValidationService : IThirdPartyMemberTicketValidationService
    {
        private readonly IVSSClientFactory _vssClientFactory;
        private readonly IThirdPartyMemberTicketsClientSettings _thirdPartyMemberTicketsClientSettings;

        public ThirdPartyMemberTicketValidationService(IVSSClientFactory vssClientFactory, IThirdPartyMemberTicketsClientSettings thirdPartyMemberTicketsClientSettings)
        {
            _vssClientFactory = vssClientFactory;
            _thirdPartyMemberTicketsClientSettings = thirdPartyMemberTicketsClientSettings;
        }

        public ValidateThirdPartyMemberTicketResponse ValidateThirdPartyMemberTicket(ValidateThirdPartyMemberTicketRequest request)
        {
            ValidateRequest(request);

            var vssClient = _vssClientFactory.Create(request.Cinema);

            var memberTicketsToValidate = GetGroupedMemberTickets(request.Tickets).ToList();
            var validateMemberTicketsRequest = new ValidateMemberTicketsRequest()
            {
                SessionId = request.Session.SessionId,
                MemberTickets = memberTicketsToValidate,
                CustomerLanguageTag = request.CustomerLanguageTag,
                AllowPartialApprovals = request.AllowPartialApprovals
            };

            var vssValidationResponse = vssClient.ValidateMemberTickets(validateMemberTicketsRequest);
            if (vssValidationResponse.IsApproved)
            {
                ////Validate that there are no modifications on the price
                var linesDictionary = vssValidationResponse.ApprovedOrderDetails.OrderDetailLines.ToDictionary(o => string.Format("{0}-{1}", o.CardNumber, o.TicketTypeCode), o => o.ApprovedPriceInCents);
                foreach (var memberIdTicket in request.Tickets)
                {
                    long approvedPriceInCents;
                    // Tickets with RequiresPriceCalculation set are not price-checked. The lookup
                    // uses each original request ticket, not the merged entries sent to the
                    // server.
                    if (memberIdTicket.RequiresPriceCalculation == false && linesDictionary.TryGetValue(string.Format("{0}-{1}", memberIdTicket.MemberCardNumber, memberIdTicket.TicketTypeCode), out approvedPriceInCents))
                    {
                        // The approved price is per ticket, so it is multiplied by quantity. For
                        // example, 850 cents times 2 gives 1700, which must equal the requested
                        // override. Tickets for which the server approved no line for this card
                        // and type are skipped.
                        var ticketPrice = approvedPriceInCents * memberIdTicket.TicketQuantity;
                        // A single mismatch returns a rejection at once, with an empty approvals
                        // list. The server's own approval is then discarded and never mapped.
                        if (ticketPrice != memberIdTicket.TicketPriceOverrideInCents)
                        {
                            return new ValidateThirdPartyMemberTicketResponse()
                            {
                                IsApproved = false,
                                MemberProviderMessage = "Provided ticket price in cents do not match the price provided by the member provider.",
                                MemberTicketApprovals = new List<MemberTicketApproval>()
                            };    
                        }    
                    }
                }    
            }

            var response = MapValidationResponse(vssValidationResponse);

            return response;
        }

        /// <summary>
        /// Tickets sharing a ticket type and card number become one entry whose quantity is their
        /// sum. Date of birth, provider name and price come from the first ticket in the group. For
        /// example, quantities 1 and 2 for the same card and type give one entry with quantity 3.
        /// The query is lazy; the caller materializes it.
        /// </summary>
        private static IEnumerable<MemberTicketToValidate> GetGroupedMemberTickets(IEnumerable<MemberTicket> memberTickets)
        {
            var groupedValidateTicketRequest = memberTickets
                .GroupBy(t => new {TicketType = t.TicketTypeCode, MemberCardNumber = t.MemberCardNumber})
                .Select(g => new MemberTicketToValidate
                {
                    DateOfBirth = g.First().DateOfBirth,
                    MemberCardNumber = g.First().MemberCardNumber,
                    MemberProviderName = g.First().MemberProviderName,
                    TicketPriceInCents = g.First().TicketPriceInCents,
                    TicketQuantity = g.Sum(t => t.TicketQuantity),
                    TicketTypeCode = g.First().TicketTypeCode
                });

            return groupedValidateTicketRequest;
        }

        /// <summary>
        /// Checks run in order and the first failure throws. Each ArgumentException message names
        /// the missing part. Every ticket is then checked, and the first invalid one stops the
        /// validation.
        /// </summary>
        private void ValidateRequest(ValidateThirdPartyMemberTicketRequest request)
        {
           if (request.Cinema == null)
           {
               throw new ArgumentException("Cinema");
           }
           if (request.Session == null)
           {
               throw new ArgumentException("Session");   
           }
           if (request.LoyaltyMemberContext == null)
           {
               throw new ArgumentException("LoyaltyMemberContext");   
           }
           if (request.Tickets == null || request.Tickets.Any() == false)
           {
               throw new ArgumentException("Tickets");   
           }

           request.Tickets.ForEach(t => EnsureMemberTicketIsValid(t, request.LoyaltyMemberContext));
        }

        /// <summary>
        /// A ticket must have a provider name, a quantity of at least 1 and a card number. A
        /// loyalty ticket also needs an authenticated loyalty member, unless the setting allows
        /// these tickets without a loyalty login.
        /// </summary>
        private void EnsureMemberTicketIsValid(MemberTicket thirdPartyMemberTicket, ILoyaltyMemberContext loyaltyMemberContext)
        {
            if (thirdPartyMemberTicket == null)
            {
                throw new ArgumentNullException("thirdPartyMemberTicket");
            }
            if (string.IsNullOrEmpty(thirdPartyMemberTicket.MemberProviderName))
            {
                throw new Exception("Cannot validate member tickets for non-member tickets.");
            }
            if (thirdPartyMemberTicket.TicketQuantity <= 0)
            {
                throw new Exception("Cannot validate member tickets with a quantity not greater than 0.");
            }
            if (string.IsNullOrEmpty(thirdPartyMemberTicket.MemberCardNumber))
            {
                throw new Exception("Cannot validate member tickets without a member card number.");
            }
            if (thirdPartyMemberTicket.IsLoyalty && _thirdPartyMemberTicketsClientSettings.EnableThirdPartyMemberTicketsWithoutLoyaltyLogin == false && loyaltyMemberContext.IsAuthenticated == false)
            {
                throw new Exception("Must log in as a Loyalty Member to redeem Loyalty Third Party Member tickets");    
            }
        }

        /// <summary>
        /// Approval flags and the provider message are always copied. Approval lines are mapped
        /// only when the server approved; otherwise MemberTicketApprovals keeps whatever default
        /// the response type sets.
        /// </summary>
        private ValidateThirdPartyMemberTicketResponse MapValidationResponse(ValidateMemberTicketsResponse vssValidationResponse)
        {
            var validateThirdPartyMemberTicketsResponse = new ValidateThirdPartyMemberTicketResponse
            {
                IsApproved = vssValidationResponse.IsApproved,
                IsPartialApproval = vssValidationResponse.IsPartialApproval,
                MemberProviderMessage = vssValidationResponse.MemberProviderMessage
            };
            
            if (validateThirdPartyMemberTicketsResponse.IsApproved)
            {
                // This uses AutoMapper's static Mapper, so a mapping from OrderDetailLine to
                // MemberTicketApproval must already be configured.
                validateThirdPartyMemberTicketsResponse.MemberTicketApprovals = vssValidationResponse.ApprovedOrderDetails.OrderDetailLines.Select(Mapper.Map<OrderDetailLine, MemberTicketApproval>).ToList();   
            }

            return validateThirdPartyMemberTicketsResponse;
        }
    }
}
