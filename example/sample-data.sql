-- Rows the example reads: one cinema whose sales server is the stand-in the start registers, one film
-- with two sessions from tomorrow, its ticket prices, and the system settings every start reads.
-- Loaded again, or after the tests, it replaces its rows and adds no second copy of a row the program reads singly.
WITH setting (Configure_strName, Configure_strValue) AS (VALUES
    ('DisplaySessionsByBusinessDate', 'N'), ('DefaultDisplaySessionCutOffMins', '0'), ('LoyaltyViaSalesServer', 'N'),
    ('GroupSessionsByAttributes', 'N'), ('DefaultShowtimeGrouping', 'CalendarDay'), ('LoyaltyConnectionTimeout', '30'),
    ('LoyaltyDefaultCinema', '1'), ('MaxTicketsPerOrder', '10'), ('EnableThirdPartyMemberTicketsWithoutLoyaltyLogin', 'N'),
    ('CheckForPriceSchemes', 'N')),
    replaced AS (DELETE FROM tblConfigure WHERE Configure_strName IN (SELECT Configure_strName FROM setting))
INSERT INTO tblConfigure (Configure_strName, Configure_strValue) SELECT * FROM setting;
DELETE FROM tblLoyaltyModuleConfig WHERE LMC_strApplicationId = '-';
INSERT INTO tblLoyaltyModuleConfig (LMC_strApplicationId) VALUES ('-');
DELETE FROM tblCinema WHERE Cinema_strID = '1';
DELETE FROM tblFilm WHERE Film_strCode = 'F1';
DELETE FROM tblMovies WHERE Cinema_strID = '1';
DELETE FROM tblSessions WHERE Cinema_strID = '1';
DELETE FROM vwPrices WHERE Cinema_strID = '1';
DELETE FROM tblSessionAreaCategories WHERE Cinema_strID = '1';
INSERT INTO tblCinema (Cinema_strID, Cinema_strName, Cinema_strVSSWebServiceURL) VALUES
    ('1', 'Harbour Lights', 'http://127.0.0.1:8701/salesserver');
INSERT INTO tblFilm (Film_strCode, Film_strTitle, Film_strHOFilmCode, Film_intDuration, Film_dtmOpeningDate) VALUES
    ('F1', 'The Long Tide', 'HO1', 112, date_trunc('day', now()) - interval '7 days');
INSERT INTO tblMovies (Cinema_strID, Movie_strID, HOPK, Movie_HOFilmCode, Movie_strName) VALUES
    ('1', 'M1', 'F1', 'HO1', 'The Long Tide');
INSERT INTO tblSessions (Cinema_strID, Session_strID, Movie_strID, Price_strGroup_Code, Session_dtmDate_Time,
    Session_strSeatAllocation_On, Session_decSeats_Available, Session_strSalesChannels, Screen_bytNum, Screen_strName) VALUES
    ('1', '101', 'M1', 'PG1', date_trunc('day', now()) + interval '1 day 18 hours', 'N', 100, ';WWW;', 1, 'Screen 1'),
    ('1', '102', 'M1', 'PG1', date_trunc('day', now()) + interval '1 day 21 hours', 'N', 100, ';WWW;', 1, 'Screen 1');
INSERT INTO vwPrices (Cinema_strID, Price_strGroup_Code, Price_strTicket_Type_Code, AreaCat_strCode, Price_intTicket_Price,
    Price_strTicket_Type_Description, TType_strSalesChannels, TType_strUseLoyaltyMemberCard) VALUES
    ('1', 'PG1', 'ADT', '0000000001', 1250, 'Adult', ';WWW;', 'N'),
    ('1', 'PG1', 'CHD', '0000000001', 850, 'Child', ';WWW;', 'N');
INSERT INTO tblSessionAreaCategories (Cinema_strID, Session_strID, AreaCat_strCode, AreaCat_strSeatAllocationOn) VALUES
    ('1', '101', '0000000001', 'N'), ('1', '102', '0000000001', 'N');
