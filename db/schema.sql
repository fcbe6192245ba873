-- The tables and columns that the SQL in src/ names, for PostgreSQL. Names are unquoted, so they fold
-- to lower case as the SQL's mixed-case names do. Load into an empty database:
--   psql -v ON_ERROR_STOP=1 -d calrevel -f db/schema.sql
-- Column types follow the name prefixes (_str varchar, _int integer, _byt smallint, _dtm timestamp,
-- _dec/_cur numeric, _uid uuid) except where a reader needs another type (noted).

CREATE TABLE tblConfigure (Configure_strName varchar, Configure_strValue varchar);

CREATE TABLE tblLoyaltyModuleConfig (
    LMC_strApplicationId varchar, LMC_strCinemaID varchar, LMC_strHOServerID varchar, LMC_intLoggingLevel integer,
    LMC_strUseLoyalLink varchar, LMC_strConnectorProgId varchar, LMC_strServiceSettings1 varchar);

CREATE TABLE tblAddressModuleConfig (
    AMC_strName varchar, AMC_strDescription varchar, AMC_strStatus varchar, AMC_strAssemblyName varchar,
    AMC_strControlSettings varchar, AMC_strServiceSettings1 varchar);

-- HOPK is integer in the two advertising tables: their readers assign it to int? without a cast.
CREATE TABLE tblAdvertisingMediaSet (
    AdvertMediaSet_intId integer, Media_strCode varchar, AdvertProfile_intId integer, HOPK integer, MediaSet_strURL varchar);

CREATE TABLE tblAdvertisingProfile (
    AdvertProfile_intId integer, AdvertProfile_strDescription varchar, AdvertProfile_strMobilePhone varchar, HOPK integer);

CREATE TABLE tblAdvanceBookingDate (
    Cinema_strID varchar, MovieSalesProfile_intID integer, SalesChl_strShortCode varchar,
    dtmAdvanceBookingDate timestamp, dtmAdvanceBookingDateUtc timestamp);

CREATE TABLE tblAdvanceBookingRule (
    Cinema_strID varchar, AdvBookRule_intID integer, AdvBookRule_intDays integer, AdvBookRule_dtmBookingStartTime timestamp,
    AdvBookRule_strBeforeDate varchar, AdvBookRule_strAdvertiseOpenSessionInAdvance varchar,
    AdvBookRule_intMaxAdditionalTimeMinutes integer);

CREATE TABLE tblAdvanceBookingRuleExceptions (
    Cinema_strID varchar, AdvBookRuleExc_intID integer, SalesChl_strShortCode varchar, AdvBookRuleExc_intDays integer,
    AdvBookRuleExc_dtmBookingStartTime timestamp, AdvBookRule_intID integer);

CREATE TABLE tblAltLanguageField (HOPK varchar, ALF_strTable varchar, ALF_strField varchar);

CREATE TABLE tblAltLanguageValue (ALF_HOPK varchar, ALV_vntPK varchar, IETF_Tag varchar, ALV_strValue varchar);

CREATE TABLE tblAreaCategory (Cinema_strID varchar, AreaCat_strCode varchar, AreaCat_strDesc varchar, AreaCat_strDescAlt varchar);

CREATE TABLE tblAttribute (
    Attrib_strCode varchar, Attrib_strDescription varchar, Attrib_strAltDescription varchar, Attrib_strShortName varchar,
    Attrib_strAltShortName varchar, Attrib_strMessage varchar, Attrib_strMessageAltLang varchar,
    Attrib_strSalesChannels varchar, Attrib_intDisplayPriority integer, HOPK varchar, Attrib_strStatus varchar);

CREATE TABLE tblAttributeUsage (Attrib_strCode varchar, AttribUsage_strContext varchar, AttribUsage_strValue varchar);

-- Latitude and longitude are read as double.
CREATE TABLE tblCinema (
    Cinema_strID varchar, Cinema_strNationalId varchar, Cinema_strName varchar, Cinema_strName_2 varchar,
    Cinema_strVSSWebServiceURL varchar, Cinema_intVSSWebServiceTimeout integer, Cinema_strServerName varchar,
    Cinema_strAddress1 varchar, Cinema_strAddress2 varchar, Cinema_strCity varchar,
    Cinema_decLatitude double precision, Cinema_decLongitude double precision, Cinema_strParkingInfo varchar,
    Cinema_strIsGiftStore varchar, "cinema_strprint@home" varchar, Cinema_strAllowOnlineVoucherValidation varchar,
    Cinema_strLoyaltyCode varchar, Cinema_strAllBookingsUnpaid varchar, Cinema_strAllowUnpaidBk varchar,
    Cinema_strIsSofaEnabled varchar, Cinema_strTimeZone varchar, Cinema_strPhone1 varchar, Cinema_strEmail varchar,
    Cinema_strTransportInfo varchar, Cinema_strDescription varchar, Cinema_strDescriptionAlt varchar, HOPK varchar,
    Cinema_strCurrencyCode varchar, "cinema_strp@h_emailfromaddress" varchar, "cinema_strp@h_emaildisplayname" varchar);

CREATE TABLE tblCinema_Operator (
    Cinema_strID varchar, CinOperator_strCode varchar, CinOperator_strName varchar, CinOperator_strShortName varchar,
    CinOperator_strHOOperatorCode varchar, CinOperator_strIsDefault varchar);

CREATE TABLE tblCinemaSiteGroup (
    CinSiteGroup_strCode varchar, CinSiteGroup_strName varchar, CinSiteGroup_strAreaCode varchar, Client_strId varchar);

CREATE TABLE tblCinemaSiteGroupLink (Cinema_strID varchar, CinSiteGroup_strCode varchar);

CREATE TABLE tblClient (Client_strId varchar, Client_strSalesChannel varchar, Client_strStatus varchar, Workstation_strCode varchar);

CREATE TABLE tblClientApiToken (ClientApiToken_strToken varchar, ClientApiToken_strClientId varchar);

CREATE TABLE tblConcessonItems (
    Cinema_strID varchar, Item_strID varchar, Item_strDescription varchar, Item_strItemDescriptionAlt varchar,
    Item_strMasterItemCode varchar, Item_strExtendedDescription varchar, Item_strAltExtendedDescription varchar,
    HOPK varchar, Item_intPrice integer, Class_strCode varchar, PTabs_intID integer, Item_strPickupRequired varchar,
    Item_strGetBarcodeFromVGC varchar, Item_strShippingMethod varchar);

CREATE TABLE tblPriceTabs (PTabs_intID integer, PTabs_strTitle varchar, PTabs_strTitleAlt varchar);

CREATE TABLE tblConcessionItemAlternates (
    Cinema_strID varchar, Item_strID varchar, ItemAlt_strID varchar, ItemAlt_intSequence integer);

CREATE TABLE tblConcessionItemPackage (
    Cinema_strID varchar, Item_strItemId varchar, Item_strSubItemId varchar, ItemPack_intSeq smallint,
    ItemPack_intQuantity integer, ItemPack_strKey varchar, ItemPack_intPrice integer);

CREATE TABLE tblDeliveryMethod (
    Cinema_strID varchar, DM_strCode varchar, DM_strName varchar, DM_strAltName varchar, DM_strPickup varchar,
    DM_strElectronic varchar, DM_intMinimumChargeCents integer);

CREATE TABLE tblDeliveryWindow (Cinema_strID varchar, DW_strName varchar, DW_strValue varchar);

CREATE TABLE tblEvent (
    Cinema_strID varchar, Event_strCode varchar, Event_strName varchar, Event_strNameAlt varchar,
    Event_strDescription varchar, Event_strDescriptionAlt varchar, Event_dtmStartDate timestamp, Event_dtmEndDate timestamp,
    Event_strStatus varchar, Event_strComingSoon varchar, Event_strWebHeaderPageName varchar,
    Event_strWebHeaderPageNameAlt varchar, Event_strWebGraphicName varchar, Event_strShortName varchar,
    Event_strShortNameAlt varchar, Event_strHasSeasonPasses varchar);

CREATE TABLE tblFilm (
    Film_strCode varchar, Film_strTitle varchar, Film_strTitleAlt varchar, Film_strCensor varchar, Film_strCensorAlt varchar,
    Film_strContent varchar, Film_strContentAlt varchar, Film_strDescriptionLong varchar, Film_strDescriptionAlt varchar,
    Film_strShortDesc varchar, Film_strShortDescAlt varchar, Film_strHOFilmCode varchar, Film_intDuration integer,
    Film_dtmOpeningDate timestamp, Film_strURLforTrailer varchar, Film_strUpcomingFeatureFlag varchar, Film_strURL1 varchar,
    FilmCat_strCode varchar, Film_strTwitterTag varchar, Film_strShortCode varchar, Film_strCorporateId varchar,
    Film_intCustomerRatingCount integer, Film_decCustomerRatingAverage numeric, Film_intTrailerCustomerRatingCount integer,
    Film_intTrailerCustomerRatingCountLiked integer, Film_strFilmWebID varchar);

CREATE TABLE tblFilmCategory (FilmCat_strCode varchar, FilmCat_strName varchar, FilmCat_strDescription varchar);

CREATE TABLE tblFilmPerson (Film_strCode varchar, Person_strCode varchar, FPerson_strType varchar);

CREATE TABLE tblLanguage (Lang_intCode integer, Lang_strINIFile varchar, Lang_strIETF_Tag varchar);

CREATE TABLE tblLoyaltyMemberActivation (
    LoyaltyMemberActivation_strLoyaltyMembershipNo varchar, LoyaltyMemberActivation_intActivated integer,
    LoyaltyMemberActivation_strActivationCode varchar);

-- Written and read only through the spXxxLoyaltyEmailChangeVerification functions below.
CREATE TABLE tblLoyaltyMemberEmailChange (
    LoyaltyMemberEmailChange_strLoyaltyMembershipNo varchar, LoyaltyMemberEmailChange_strNewEmailAddress varchar,
    LoyaltyMemberEmailChange_dtmTimeOfRequest timestamp, LoyaltyMemberEmailChange_strVerificationCode varchar,
    LoyaltyMemberEmailChange_intVerified integer);

CREATE TABLE tblLoyaltyMemberPasswordResetCode (
    LoyaltyMemberPasswordResetCode_strLoyaltyMembershipId varchar, LoyaltyMemberPasswordResetCode_uidResetCode uuid,
    LoyaltyMemberPasswordResetCode_dtmCreated timestamp);

CREATE TABLE tblMemberModuleCardVerifier (
    MMC_strName varchar, MMCardVerifier_strUrl varchar, MMCardVerifier_intWidth integer, MMCardVerifier_intHeight integer);

CREATE TABLE tblMovies (
    Cinema_strID varchar, Movie_strID varchar, HOPK varchar, Movie_HOFilmCode varchar, Movie_strName varchar,
    Movie_strName_2 varchar, Movie_strRating varchar, Movie_strRating_2 varchar, Movie_strRating_Description varchar,
    Movie_strRating_Description_2 varchar, Movie_intList_Pos integer, Movie_strPlaythroughMarketingFilm varchar);

CREATE TABLE tblMovieSalesProfile (
    Cinema_strID varchar, MovieSalesProfile_intID integer, Movie_strCode varchar, SalesProfile_intID integer);

CREATE TABLE tblOrder (
    Order_strUserId varchar, Order_strClientId varchar, Order_strClientClass varchar, Order_dtmInitiated timestamp,
    Order_strCinemaId varchar, Order_intCalrevelTransNumber integer, Order_strCalrevelBookingId varchar,
    Order_intCalrevelBookingNumber integer, Order_intBFeeValueinCents integer, Order_intOrderValueinCents integer,
    Order_intTicketFeeValueInCents integer, Order_intFreightValueinCents integer, Order_intBookingFeeOverride integer,
    Order_dtmLastUpdated timestamp, Order_strFirstName varchar, Order_strLastName varchar, Order_strPhone varchar,
    Order_strEmail varchar, Order_strZipCode varchar, Order_strPickupComments varchar, Order_strOrderMoved varchar,
    Order_dtmExternalPaymentFinishing timestamp, Order_dtmExternalPaymentFailsafeFinishing timestamp,
    Order_strTransIdTemp varchar, Order_strLastPromotionCode varchar, Order_intCurrentSessionId integer,
    Order_strPaymentStarting varchar, Order_strCustomerMemberCode varchar, Order_strCustomerId varchar, Order_strWorkstation varchar);

CREATE TABLE tblOrderHistory (
    OrderH_intID integer GENERATED BY DEFAULT AS IDENTITY, OrderH_strUserId varchar, OrderH_strClientId varchar, OrderH_strClientClass varchar,
    OrderH_dtmInitiated timestamp, OrderH_strCinemaId varchar, OrderH_strCustomerId varchar,
    OrderH_intCalrevelTransNumber integer, OrderH_strCalrevelBookingId varchar, OrderH_intCalrevelBookingNumber integer,
    OrderH_intBFeeValueinCents integer, OrderH_intOrderValueinCents integer, OrderH_intTicketFeeValueInCents integer,
    OrderH_intFreightValueinCents integer, OrderH_intBookingFeeOverride integer, OrderH_dtmLastUpdated timestamp,
    OrderH_strFirstName varchar, OrderH_strLastName varchar, OrderH_strPhone varchar, OrderH_strEmail varchar,
    OrderH_strZipCode varchar, OrderH_strPickupComments varchar, OrderH_strOrderMoved varchar,
    OrderH_dtmExternalPaymentFinishing timestamp, OrderH_dtmExternalPaymentFailsafeFinishing timestamp,
    OrderH_strTransIdTemp varchar, OrderH_strEmailConfirmationSent varchar, OrderH_strCancelled varchar,
    OrderH_strCustomerMemberCode varchar);

CREATE TABLE tblOrderDelivery (
    Order_strUserId varchar, OrderD_strDeliveryCode varchar, OrderD_strDeliveryMethod varchar, OrderD_strGiftMessage varchar,
    OrderD_strIsGiftWrapped varchar, OrderD_strBillingName varchar, OrderD_strBillingCompanyName varchar,
    OrderD_strBillingAddress1 varchar, OrderD_strBillingAddress2 varchar, OrderD_strBillingAddress3 varchar,
    OrderD_strBillingTown varchar, OrderD_strBillingCountry varchar, OrderD_strBillingPostcode varchar,
    OrderD_strBillingPhoneNumber varchar, OrderD_strBillingEmail varchar, OrderD_strDeliveryName varchar,
    OrderD_strDeliveryCompanyName varchar, OrderD_strDeliveryAddress1 varchar, OrderD_strDeliveryAddress2 varchar,
    OrderD_strDeliveryAddress3 varchar, OrderD_strDeliveryTown varchar, OrderD_strDeliveryCountry varchar,
    OrderD_strDeliveryPostcode varchar, OrderD_strDeliveryPhoneNumber varchar, OrderD_strDeliveryEmail varchar);

CREATE TABLE tblOrderDeliveryHistory (
    OrderH_intID integer, OrderH_strUserId varchar, OrderDH_strDeliveryCode varchar, OrderDH_strDeliveryMethod varchar,
    OrderDH_strGiftMessage varchar, OrderDH_strIsGiftWrapped varchar, OrderDH_strBillingName varchar,
    OrderDH_strBillingCompanyName varchar, OrderDH_strBillingAddress1 varchar, OrderDH_strBillingAddress2 varchar,
    OrderDH_strBillingAddress3 varchar, OrderDH_strBillingTown varchar, OrderDH_strBillingCountry varchar,
    OrderDH_strBillingPostcode varchar, OrderDH_strBillingPhoneNumber varchar, OrderDH_strBillingEmail varchar,
    OrderDH_strDeliveryName varchar, OrderDH_strDeliveryCompanyName varchar, OrderDH_strDeliveryAddress1 varchar,
    OrderDH_strDeliveryAddress2 varchar, OrderDH_strDeliveryAddress3 varchar, OrderDH_strDeliveryTown varchar,
    OrderDH_strDeliveryCountry varchar, OrderDH_strDeliveryPostcode varchar, OrderDH_strDeliveryPhoneNumber varchar,
    OrderDH_strDeliveryEmail varchar);

CREATE TABLE tblOrderExData (
    Order_strUserId varchar, OrderEx_strMsg varchar, OrderEx_strBrowserSession varchar, OrderEx_strLoyaltyMbrConfirmed varchar,
    OrderEx_strMbrToBeActivated varchar, OrderEx_strMemberValidatedByPassword varchar,
    OrderEx_dtmLoyaltySessionExpiryDate timestamp);

-- Item_strItemDescription is read with the item columns but is not one of tblConcessonItems' names.
CREATE TABLE tblOrderInventory (
    Order_strUserId varchar, Item_strItemId varchar, Item_strItemDescription varchar, OrderI_intInventoryId integer,
    OrderI_intItemSequence integer, OrderI_intSessionId integer, OrderI_intPriceInCents integer, OrderI_intQty integer,
    OrderI_decDiscLtyPointsCost numeric, OrderI_strParentTTypeCode varchar, OrderI_intPackageGroupNo integer,
    OrderI_intDiscountInCents integer, OrderI_intDiscountQty integer, OrderI_strDiscRptCode varchar,
    OrderI_intLoyaltyRecognitionId integer, OrderI_intLoyaltyRecognitionSequence integer, OrderI_strPromoCode varchar,
    OrderI_strPromoRptCode varchar, OrderI_strDeliveryCode varchar, OrderI_strShippingCode varchar,
    OrderI_strPurchaseType varchar, OrderI_strItemHOPK varchar, OrderI_strGetBarcodeFromVGC varchar,
    OrderI_strIsLoyaltyMembershipActivation varchar, OrderI_strIsGift varchar, OrderI_strHeadOfficeItemCode varchar,
    OrderI_strOrdered varchar);

CREATE TABLE tblOrderInventoryHistory (
    OrderH_intID integer, Item_strItemId varchar, Item_strItemDescription varchar, OrderIH_intInventoryId integer,
    OrderIH_intItemSequence integer, OrderIH_intSessionId integer, OrderIH_intPriceInCents integer, OrderIH_intQty integer,
    OrderIH_decDiscLtyPointsCost numeric, OrderIH_strParentTTypeCode varchar, OrderIH_intPackageGroupNo integer,
    OrderIH_intDiscountInCents integer, OrderIH_intDiscountQty integer, OrderIH_strDiscRptCode varchar,
    OrderIH_intLoyaltyRecognitionId integer, OrderIH_intLoyaltyRecognitionSequence integer, OrderIH_strPromoCode varchar,
    OrderIH_strPromoRptCode varchar, OrderIH_strDeliveryCode varchar, OrderIH_strShippingCode varchar,
    OrderIH_strPurchaseType varchar, OrderIH_strItemHOPK varchar, OrderIH_strGetBarcodeFromVGC varchar,
    OrderIH_strIsLoyaltyMembershipActivation varchar, OrderH_strUserId varchar, OrderIH_strIsGift varchar,
    OrderIH_strHeadOfficeItemCode varchar, OrderIH_strOrdered varchar);

CREATE TABLE tblOrderInventoryPrintHistory (
    OrderIPH_intInventoryPrintId integer, OrderH_intId integer, Item_strItemId varchar, OrderIH_intItemSequence integer,
    OrderIPH_strPrintDocType varchar, OrderIPH_strPrintStream varchar);

CREATE TABLE tblOrderPayment (
    Order_strUserId varchar, OrderP_intPaymentID integer, PayType_strType varchar, OrderP_intAmount integer,
    OrderP_dtmProcessed timestamp, OrderP_strStatus varchar, OrderP_strNameOnCard varchar, OrderP_strCard varchar,
    OrderP_strExpiryMonth varchar, OrderP_strExpiryYear varchar, OrderP_strCardType varchar, OrderP_strCardValidMonth varchar,
    OrderP_strCardValidYear varchar, OrderP_strTenderCategory varchar, OrderP_strPaymentStatus varchar,
    OrderP_intPaymentSequence integer, OrderP_intBilledAmount integer, OrderP_strTransactionRef varchar);

CREATE TABLE tblOrderPaymentHistory (
    OrderH_intId integer, OrderH_strUserId varchar, OrderPH_intPaymentID integer, PayType_strType varchar,
    OrderPH_intAmount integer, OrderPH_dtmProcessed timestamp, OrderPH_strStatus varchar, OrderPH_strNameOnCard varchar,
    OrderPH_strCard varchar, OrderPH_strExpiryMonth varchar, OrderPH_strExpiryYear varchar, OrderPH_strCardType varchar,
    OrderPH_strCardValidMonth varchar, OrderPH_strCardValidYear varchar, OrderPH_strTenderCategory varchar,
    OrderPH_strPaymentStatus varchar, OrderPH_intPaymentSequence integer, OrderPH_intBilledAmount integer,
    OrderPH_strTransactionRef varchar);

CREATE TABLE tblOrderPrint (
    Order_strUserId varchar, OrderP_strPrintDocType varchar, OrderP_strPrintSteam varchar, OrderP_strCinemaID varchar,
    OrderP_intCalrevelBookingNumber integer, OrderP_strCustomerEmail varchar, OrderP_strCustomerName varchar,
    OrderP_strCustomerAddress1 varchar, OrderP_strCustomerAddress2 varchar, OrderP_strCustomerZipCode varchar);

-- The grid seat columns are read as strings. Price_, AreaCat_, MMC_, PromotionTT_ and CinOperator_
-- columns are read from these tables' own rows.
CREATE TABLE tblOrderTicket (
    Order_strUserId varchar, OrderT_intTicketId integer, OrderT_intSequence integer, OrderT_intSessionId integer,
    Price_strCode varchar, Price_strDescription varchar, Price_strDescriptionAlt varchar, Price_strParentDescription varchar,
    Price_strParentDescriptionAlt varchar, OrderT_intTicketPriceInCents integer, OrderT_intDiscountInCents integer,
    OrderT_strLoyaltyRecognitionId varchar, OrderT_intLoyaltyRecognitionSequence integer, OrderT_intLoyaltyPointsCost numeric,
    OrderT_decDiscLtyPointsCost numeric, OrderT_strTicketTypeHOPK varchar, OrderT_strStatus varchar,
    OrderT_strParentTTypeCode varchar, OrderT_intPackageGroupNo integer, OrderT_strVoucherBarcode varchar,
    OrderT_strVoucherPIN varchar, OrderT_strMovieID varchar, OrderT_strMovieName varchar, OrderT_strMovieNameAlt varchar,
    OrderT_strScreenName varchar, OrderT_intScreenNum integer, OrderT_dtmSessionDateTime timestamp,
    OrderT_strSeatAllocationOn varchar, OrderT_strSeatsSelected varchar, OrderT_strSeatRowId varchar, OrderT_strSeatNum varchar,
    OrderT_intGridSeatRowId varchar, OrderT_intGridSeatNum varchar, AreaCat_intSeq integer, MMC_strName varchar,
    OrderT_ThirdPartyMemberCardNumber varchar, OrderT_ThirdPartyMemberCardNumberHash varchar, PromotionTT_intID integer,
    OrderT_PromotionGroupNumber integer, OrderT_strFilmHOPK varchar, OrderT_strFilmHOCode varchar, CinOperator_strCode varchar,
    OrderT_intBookingFeeOverride integer, OrderT_intTotalTicketFeeInCents integer, OrderT_strDiscountCode varchar, OrderT_strIsLoyaltyReward varchar, OrderT_strLoyaltyBalanceTypeId varchar);

CREATE TABLE tblOrderTicketHistory (
    OrderH_intID integer, OrderTH_intTicketId integer, OrderTH_intSequence integer, OrderTH_intSessionId integer,
    Price_strCode varchar, Price_strDescription varchar, Price_strDescriptionAlt varchar, Price_strParentDescription varchar,
    Price_strParentDescriptionAlt varchar, OrderTH_intTicketPriceInCents integer, OrderTH_intDiscountInCents integer,
    OrderTH_strLoyaltyRecognitionId varchar, OrderTH_intLoyaltyRecognitionSequence integer, OrderTH_intLoyaltyPointsCost numeric,
    OrderTH_decDiscLtyPointsCost numeric, OrderTH_strTicketTypeHOPK varchar, OrderTH_strStatus varchar,
    OrderTH_strParentTTypeCode varchar, OrderTH_intPackageGroupNo integer, OrderTH_strVoucherBarcode varchar,
    OrderTH_strMovieID varchar, OrderTH_strMovieName varchar, OrderTH_strMovieNameAlt varchar, OrderTH_strScreenName varchar,
    OrderTH_intScreenNum integer, OrderTH_dtmSessionDateTime timestamp, OrderTH_strSeatAllocationOn varchar,
    OrderTH_strSeatsSelected varchar, OrderTH_strSeatRowId varchar, OrderTH_strSeatNum varchar,
    OrderTH_intGridSeatRowId varchar, OrderTH_intGridSeatNum varchar, MMC_strName varchar, PromotionTT_intID integer,
    OrderTH_PromotionGroupNumber integer, OrderTH_strFilmHOPK varchar, OrderTH_strFilmHOCode varchar,
    CinOperator_strCode varchar, OrderTH_intBookingFeeOverride integer, OrderTH_intTotalTicketFeeInCents integer,
    OrderH_strUserId varchar, OrderTH_strDiscountCode varchar, OrderTH_strIsLoyaltyReward varchar, OrderTH_strLoyaltyBalanceTypeId varchar);

CREATE TABLE tblOrderWebPaymentData (
    OrderWP_strUserId varchar, OrderWP_strCustName varchar, OrderWP_strPhone varchar, OrderWP_strMobileMake varchar,
    OrderWP_strMobileModel varchar, OrderWP_strCardNumber varchar, OrderWP_strCardType varchar,
    OrderWP_strCardExpiryMonth varchar, OrderWP_strCardExpiryYear varchar, OrderWP_strLoyaltyCardNumber varchar,
    OrderWP_strSMSChecked varchar, OrderWP_intAttemptNumber integer, OrderWP_strToken varchar,
    OrderWP_strCalrevelTransRef varchar, OrderWP_strBankService varchar, OrderWP_strPaymentMethod varchar, OrderWP_strLanguage varchar);

CREATE TABLE tblOrderWebPaymentDataHistory (
    OrderH_intId integer, OrderWPH_strUserId varchar, OrderWPH_strCustName varchar, OrderWPH_strPhone varchar,
    OrderWPH_strMobileMake varchar, OrderWPH_strMobileModel varchar, OrderWPH_strCardNumber varchar,
    OrderWPH_strCardType varchar, OrderWPH_strCardExpiryMonth varchar, OrderWPH_strCardExpiryYear varchar,
    OrderWPH_strLoyaltyCardNumber varchar, OrderWPH_strSMSChecked varchar, OrderWPH_intAttemptNumber integer,
    OrderWPH_strToken varchar, OrderWPH_strCalrevelTransRef varchar, OrderWPH_strBankService varchar);

CREATE TABLE tblPaymentType (
    PayType_strCode varchar, PayType_strType varchar, PayType_strName varchar, PayType_strDisplayName varchar,
    PayType_strCalrevelProcessed varchar, PayType_strStatus varchar, PayType_strCash varchar, PayType_strCreditCard varchar,
    PayType_strDebitCard varchar, PayType_strStoredValueCard varchar, PayType_strLoyalty varchar);

CREATE TABLE tblPerson (
    Person_strCode varchar, Person_strFirstName varchar, Person_strLastName varchar, Person_strUrlToDetails varchar);

-- Seats available is read as int.
CREATE TABLE tblPlaythroughSessions (
    Cinema_strID varchar, Session_strID varchar, Movie_strID varchar, Session_strPlaythroughID varchar,
    Session_dtmDate_Time timestamp, Session_strChild_Allowed varchar, Session_decSeats_Available integer,
    Session_strSeatAllocation_On varchar, CinOperator_strCode varchar, Screen_bytNum smallint, Screen_strName varchar,
    Screen_strNameAlt varchar, Event_strCode varchar, Format_strCode varchar);

CREATE TABLE tblPricePackages (
    Cinema_strID varchar, PGroup_strCode varchar, Price_strCode varchar, Price_strDescription varchar,
    Price_strDescriptionAlt varchar, TType_strCode varchar, Item_strItemId varchar, PPack_strType varchar,
    PPack_intQuantity integer);

CREATE TABLE tblPricesAll (
    Cinema_strID varchar, Price_strGroup_Code varchar, Price_strTicket_Type_Code varchar, AreaCat_strCode varchar);

CREATE TABLE tblPricesFees (
    Cinema_strID varchar, Price_strGroup_Code varchar, Price_strTicket_Type_Code varchar, PricesFees_strSalesChannel varchar,
    PricesFees_intTicketFeeValueInCents integer);

CREATE TABLE tblPromotionHeader (
    Cinema_strID varchar, PromotionH_strCode varchar, PromotionH_strDescription varchar, PromotionH_strShortDesc varchar,
    PromotionH_strPromoType varchar, PromotionH_strDealType varchar, PromotionH_strPromCode varchar,
    PromotionH_strLoyaltyRecogCode varchar, CinOperator_strCode varchar, Event_strCode varchar,
    PromotionH_dtmEffectiveFrom timestamp, PromotionH_dtmEffectiveTo timestamp, PromotionH_dtmStartTime timestamp,
    PromotionH_dtmEndTime timestamp, PromotionH_strSunday varchar, PromotionH_strMonday varchar, PromotionH_strTuesday varchar,
    PromotionH_strWednesday varchar, PromotionH_strThursday varchar, PromotionH_strFriday varchar,
    PromotionH_strSaturday varchar);

CREATE TABLE tblPromotionCard (
    PromoCard_intId integer, Cinema_strID varchar, PromotionH_strCode varchar, Card_strBrand varchar, Card_strCoBrand varchar);

CREATE TABLE tblPromotionDetails (
    Cinema_strID varchar, PromotionH_strCode varchar, Item_strItemId varchar, Class_strCode varchar,
    PromotionD_strRptCode varchar, PromotionD_intPrice integer, PromotionD_intPriceOff integer, PromotionD_decDiscount numeric);

CREATE TABLE tblPromotionDealGroup (
    Cinema_strID varchar, PromotionH_strCode varchar, PromotionDG_intID integer, PromotionDG_intGroupNo integer, HOPK varchar,
    PromotionDG_strType varchar, PromotionDG_strListComment varchar, PromotionDG_strListCommentAltLang varchar,
    PromotionDG_intMinimumRequired integer, PromotionDG_intMaximumAvailable integer);

CREATE TABLE tblPromotionTicket (
    Cinema_strID varchar, PromotionH_strCode varchar, PromotionT_intID integer, PromotionDG_intID integer,
    PromotionT_strStatus varchar, PGroup_strCode varchar, TType_strCode varchar, Film_strCode varchar, Format_strCode varchar,
    PromotionT_curDiscount numeric, PromotionT_curPrice numeric, PromotionT_curPriceOff numeric,
    PromotionT_strPromoType varchar, PromotionT_strRptCode varchar);

CREATE TABLE tblPromotionTicketType (
    Cinema_strID varchar, PromotionH_strCode varchar, PromotionTT_intID integer, PromotionDG_intID integer,
    PGroup_strCode varchar, TType_strCode varchar, PromotionTT_strStatus varchar, PromotionTT_strDescription varchar,
    PromotionTT_strDescriptionAltLang varchar, PromotionTT_strPromoType varchar, PromotionTT_curPrice numeric,
    PromotionTT_curDiscount numeric, PromotionTT_curPriceOff numeric, PromotionTT_intMinimumPriceInCents integer,
    PromotionTT_intMaximumPriceInCents integer);

-- Written only through the spSaveRefund...History functions below, whose parameters name the columns.
CREATE TABLE tblRefundHistory (
    RefundH_intID integer GENERATED BY DEFAULT AS IDENTITY, UserId varchar, RefundH_intCalrevelBookingNumber integer,
    RefundH_strCalrevelBookingId varchar, RefundH_intCalrevelTransNumber integer, RefundH_strCinemaId varchar,
    RefundH_intRefundValueinCents integer, RefundH_BFeeRefunded varchar, RefundH_intBFeeValueinCents integer,
    RefundH_strCardNumberOverride varchar, RefundH_strRefundReason varchar, RefundH_strRefundReasonComment varchar,
    RefundH_strRefundCard varchar, RefundH_strOriginalSalesChannel varchar, OrderHistoryId integer,
    RefundH_intBookingFeeOverride integer);

CREATE TABLE tblRefundInventoryHistory (
    RefundH_intID integer, UserId varchar, Item_strItemId varchar, RefundIH_intPackageGroupNo integer,
    RefundIH_intPriceinCents integer, RefundIH_intQty integer, Item_strItemDescription varchar,
    RefundIH_strIsPriorDayRefund varchar);

CREATE TABLE tblRefundTicketHistory (
    RefundH_intID integer, UserId varchar, RefundTH_intSessionId integer, RefundTH_dtmSessionDateTime timestamp,
    RefundTH_strMovieName varchar, RefundTH_intPackageGroupNo integer, RefundTH_intTicketPriceinCents integer,
    Price_strCode varchar, Price_strDescription varchar, Price_strParentDescription varchar,
    RefundTH_strIsPriorDayRefund varchar, RefundTH_strIsTicketCollected varchar, RefundTH_strDistribName varchar,
    RefundTH_strSeatRowId varchar, RefundTH_strSeatNum varchar, RefundTH_strFilmHOPK varchar, RefundTH_strFilmHOCode varchar,
    RefundTH_intScreenNum integer, RefundTH_intBookingFeeOverride integer, RefundTH_intSequence integer);

CREATE TABLE tblSalesProfile (Cinema_strID varchar, SalesProfile_intID integer, AdvBookRule_intID integer);

CREATE TABLE tblScreenAttribute (Cinema_strID varchar, Screen_bytNum smallint, Attrib_strShortName varchar);

CREATE TABLE tblSeatPlan (
    Cinema_strID varchar, Screen_bytNum smallint, ScreenL_intId integer, SeatPlan_strLayoutData varchar,
    SeatPlan_strIsDefaultLayout varchar);

CREATE TABLE tblSessionAreaCategories (
    Cinema_strID varchar, Session_strID varchar, AreaCat_strCode varchar, AreaCat_strSeatAllocationOn varchar);

CREATE TABLE tblSessionAttribute (Cinema_strID varchar, Session_strID varchar, Attrib_strShortName varchar);

-- Seats available is read as int.
CREATE TABLE tblSessions (
    Cinema_strID varchar, Session_strID varchar, Movie_strID varchar, Price_strGroup_Code varchar,
    Session_dtmDate_Time timestamp, Session_strSeatAllocation_On varchar, Session_decSeats_Available integer,
    Session_strChild_Allowed varchar, Session_strNoFreeList varchar, Event_strCode varchar, Screen_bytNum smallint,
    Screen_strName varchar, Screen_strNameAlt varchar, Session_strSalesChannels varchar, CinOperator_strCode varchar,
    Format_strCode varchar, Session_strPlaythroughID varchar, Session_strRestrictToFilmPromotions varchar,
    Session_strAttributes varchar);

-- Session_intSessionId is text: the SQL compares it with tblSessions.Session_strID.
CREATE TABLE tblSessionTicketPriceAdjustment (
    Cinema_strID varchar, Session_intSessionId varchar, Price_strCode varchar, AreaCat_strCode varchar,
    STPA_strIsAvailable varchar, STPA_intTicketsRemaining integer);

CREATE TABLE tblTicket_Discount (
    Cinema_strID varchar, PromotionH_strCode varchar, PGroup_strCode varchar, TType_strCode varchar,
    DiscTicket_strDescription varchar, DiscTicket_strLoyaltyOnly varchar, DiscTicket_strRptCode varchar,
    DiscPrice_curFixedPrice numeric, DiscPrice_curPercDiscount numeric, DiscPrice_curPriceOff numeric,
    DiscPrice_strPercVariable varchar, DiscPrice_strPriceOffVariable varchar);

CREATE TABLE tblTicketType_Barcodes (Cinema_strID varchar, TTypeBarcode_strBarcode varchar, TType_strCode varchar);

CREATE TABLE tblWebPaymentConfig (
    Cinema_strID varchar, WebPay_strCardType varchar, WebPay_strBankService varchar, WebPay_strActive varchar,
    WebPay_strLinkPage varchar, WebPay_strLinkPageVssParam varchar, WebPay_strCCTwoPhase varchar,
    WebPay_strCalrevel3DSecureEnabled varchar, WebPay_strCalrevel3DSInputFields1 varchar,
    WebPay_strCalrevel3DSOutputFields1 varchar, WebPay_strCalrevel3DSReturnFields varchar,
    WebPay_strCalrevel3DSRedirectMethod varchar, WebPay_strCalrevel3DSRedirectFields varchar,
    WebPay_strControlSettings varchar);

-- A view in the cinema database; a table here.
CREATE TABLE vwPrices (
    Cinema_strID varchar, Price_strGroup_Code varchar, Price_strTicket_Type_Code varchar, AreaCat_strCode varchar,
    AreaCat_intSeq integer, Price_intTicket_Price integer, Price_intSurcharge integer, Price_intSequence integer,
    Price_intSubSequence integer, Price_intMinDaysAdvancePurchase integer, Price_strTicket_Type_Description varchar,
    Price_strTicket_Type_Description_2 varchar, Price_strChild_Ticket varchar, Price_strPackage varchar,
    Price_strRedemption varchar, Price_strComp varchar, Price_strDynamicPricing varchar, TType_strLongDescription varchar,
    TType_strLongDescriptionAlt varchar, TType_strAvailRecognitionOnly varchar, TType_strAvailLoyaltyOnly varchar,
    TType_strSalesChannels varchar, TType_strMemberCard varchar, TType_strUseLoyaltyMemberCard varchar,
    TType_strHOCode varchar, TType_strLimitToFilmPromotions varchar, TType_strValidateOnline varchar,
    TType_strLimitToPromotion varchar, MMC_strName varchar, HOPK varchar);

-- Stored procedures, called as SELECT * FROM name(parameter => value, ...).

CREATE FUNCTION spGetOrderExData(UserId text) RETURNS SETOF tblOrderExData LANGUAGE sql AS $$
    SELECT * FROM tblOrderExData WHERE Order_strUserId = $1
$$;

-- ConfirmUserSelection is the member-confirmed flag.
CREATE FUNCTION spSaveOrderExData(UserId text, OrderEx_strMsg text, BrowserSession text, ConfirmUserSelection text,
    OrderEx_strMbrToBeActivated text, OrderEx_strMemberValidatedByPassword text) RETURNS void LANGUAGE sql AS $$
    UPDATE tblOrderExData SET OrderEx_strMsg = $2, OrderEx_strBrowserSession = $3, OrderEx_strLoyaltyMbrConfirmed = $4,
        OrderEx_strMbrToBeActivated = $5, OrderEx_strMemberValidatedByPassword = $6
    WHERE Order_strUserId = $1;
    INSERT INTO tblOrderExData (Order_strUserId, OrderEx_strMsg, OrderEx_strBrowserSession, OrderEx_strLoyaltyMbrConfirmed,
        OrderEx_strMbrToBeActivated, OrderEx_strMemberValidatedByPassword)
    SELECT $1, $2, $3, $4, $5, $6 WHERE NOT EXISTS (SELECT 1 FROM tblOrderExData WHERE Order_strUserId = $1);
$$;

CREATE FUNCTION spDeleteOrderExData(UserId text) RETURNS void LANGUAGE sql AS $$
    DELETE FROM tblOrderExData WHERE Order_strUserId = $1
$$;

CREATE FUNCTION spGetPayTypeBankService(WebPay_strCardType text, Cinema_strID text) RETURNS SETOF tblWebPaymentConfig
LANGUAGE sql AS $$
    SELECT * FROM tblWebPaymentConfig WHERE WebPay_strCardType = $1 AND Cinema_strID = $2 AND WebPay_strActive = 'Y'
$$;

CREATE FUNCTION spCreateLoyaltyEmailChangeVerification(LoyaltyMemberEmailChange_strLoyaltyMembershipNo text,
    LoyaltyMemberEmailChange_strNewEmailAddress text, LoyaltyMemberEmailChange_intVerified integer,
    LoyaltyMemberEmailChange_strVerificationCode text) RETURNS void LANGUAGE sql AS $$
    INSERT INTO tblLoyaltyMemberEmailChange VALUES ($1, $2, LOCALTIMESTAMP, $4, $3)
$$;

CREATE FUNCTION spLoyaltyEmailChangeVerification(LoyaltyMemberEmailChange_strLoyaltyMembershipNo text,
    LoyaltyMemberEmailChange_strNewEmailAddress text, LoyaltyMemberEmailChange_dtmTimeOfRequest timestamp,
    LoyaltyMemberEmailChange_intVerified integer) RETURNS void LANGUAGE sql AS $$
    UPDATE tblLoyaltyMemberEmailChange SET LoyaltyMemberEmailChange_intVerified = $4
    WHERE LoyaltyMemberEmailChange_strLoyaltyMembershipNo = $1 AND LoyaltyMemberEmailChange_strNewEmailAddress = $2
        AND LoyaltyMemberEmailChange_dtmTimeOfRequest = $3
$$;

CREATE FUNCTION spGetLoyaltyEmailChangeVerification(LoyaltyMemberEmailChange_strLoyaltyMembershipNo text)
RETURNS SETOF tblLoyaltyMemberEmailChange LANGUAGE sql AS $$
    SELECT * FROM tblLoyaltyMemberEmailChange WHERE LoyaltyMemberEmailChange_strLoyaltyMembershipNo = $1
$$;

-- Each returns the refund history id: the new one, or the one the row is saved under.
CREATE FUNCTION spSaveRefundHistory(UserId text, RefundH_intCalrevelBookingNumber text, RefundH_strCalrevelBookingId text,
    RefundH_intCalrevelTransNumber text, RefundH_strCinemaId text, RefundH_intRefundValueinCents text,
    RefundH_BFeeRefunded text, RefundH_intBFeeValueinCents text, RefundH_strCardNumberOverride text,
    RefundH_strRefundReason text, RefundH_strRefundReasonComment text, RefundH_strRefundCard text,
    RefundH_strOriginalSalesChannel text, OrderHistoryId text, RefundH_intBookingFeeOverride text) RETURNS integer
LANGUAGE sql AS $$
    INSERT INTO tblRefundHistory VALUES (DEFAULT, $1, $2::integer, $3, $4::integer, $5, $6::integer, $7, $8::integer, $9, $10,
        $11, $12, $13, $14::integer, $15::integer) RETURNING RefundH_intID
$$;

CREATE FUNCTION spSaveRefundTicketHistory(RefundH_intID text, UserId text, RefundTH_intSessionId text,
    RefundTH_dtmSessionDateTime text, RefundTH_strMovieName text, RefundTH_intPackageGroupNo text,
    RefundTH_intTicketPriceinCents text, Price_strCode text, Price_strDescription text, Price_strParentDescription text,
    RefundTH_strIsPriorDayRefund text, RefundTH_strIsTicketCollected text, RefundTH_strDistribName text,
    RefundTH_strSeatRowId text, RefundTH_strSeatNum text, RefundTH_strFilmHOPK text, RefundTH_strFilmHOCode text,
    RefundTH_intScreenNum text, RefundTH_intBookingFeeOverride text, RefundTH_intSequence text) RETURNS integer
LANGUAGE sql AS $$
    INSERT INTO tblRefundTicketHistory VALUES ($1::integer, $2, $3::integer, $4::timestamp, $5, $6::integer, $7::integer, $8,
        $9, $10, $11, $12, $13, $14, $15, $16, $17, $18::integer, $19::integer, $20::integer) RETURNING RefundH_intID
$$;

CREATE FUNCTION spSaveRefundInventoryHistory(RefundH_intID text, UserId text, Item_strItemId text,
    RefundIH_intPackageGroupNo text, RefundIH_intPriceinCents text, RefundIH_intQty text, Item_strItemDescription text,
    RefundIH_strIsPriorDayRefund text) RETURNS integer LANGUAGE sql AS $$
    INSERT INTO tblRefundInventoryHistory VALUES ($1::integer, $2, $3, $4::integer, $5::integer, $6::integer, $7, $8)
    RETURNING RefundH_intID
$$;
