-- Stand-in for the ODIN database (SQL Server) on MariaDB: the scrip master, the EQSIP scrip table,
-- the client facility rows, and the procedures that RestBL.Common and the FT.TradingBL stand-in call.
CREATE OR REPLACE TABLE tbl_ScripMaster (
    sDerivitiveDesc VARCHAR(100), sSecurityDesc VARCHAR(100), nRegularLot INT NOT NULL DEFAULT 0,
    nMarketSegmentId INT NOT NULL, nInstrumentType INT NOT NULL DEFAULT 0, nPriceBdAttribute INT NOT NULL DEFAULT 0,
    nExpiryDate INT NOT NULL DEFAULT 0, sInstrumentName VARCHAR(20), sOptionType VARCHAR(5), sSymbol VARCHAR(50),
    DecimalLocator INT NOT NULL DEFAULT 0, nFIILimit INT NOT NULL DEFAULT 0, nNRILimit INT NOT NULL DEFAULT 0,
    nPriceTick INT NOT NULL DEFAULT 0, sSeries VARCHAR(10), nStrikePrice VARCHAR(20), nAssetToken INT NOT NULL DEFAULT 0,
    nToken INT NOT NULL, nSPOS INT NOT NULL DEFAULT 0, nPOS INT NOT NULL DEFAULT 0, nSpread INT NOT NULL DEFAULT 0,
    sISINCode VARCHAR(20), sGlobalNormalFlag VARCHAR(5), nExpiryDate1 VARCHAR(20), nStrikePrice1 VARCHAR(20),
    nExpiryDate2 VARCHAR(20), nFIIFlag INT NOT NULL DEFAULT 0, nMarginTypeIndicator INT NOT NULL DEFAULT 0,
    nAVMBuyMargin INT NOT NULL DEFAULT 0, nAVMSellMargin INT NOT NULL DEFAULT 0, nPriceNum INT NOT NULL DEFAULT 1,
    nPriceDen INT NOT NULL DEFAULT 1, nIsAsset INT NOT NULL DEFAULT 0, nIntrinsicValue INT NOT NULL DEFAULT 0,
    nIsIndex INT NOT NULL DEFAULT 0, nFOExists INT NOT NULL DEFAULT 0, nCoCode INT NOT NULL DEFAULT 0,
    nSectorCode INT NOT NULL DEFAULT 0, nOtherExchToken INT NOT NULL DEFAULT 0, sSector VARCHAR(50),
    nExpiryMonth INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE tbl_EQSIPScripMaster (
    nMarketSegmentId INT NOT NULL, sSeries VARCHAR(10) NOT NULL, sSymbol VARCHAR(50) NOT NULL
);

CREATE OR REPLACE TABLE tbl_ClientFacility (
    sUserId VARCHAR(50) NOT NULL, Type VARCHAR(20) NOT NULL, nBitValue INT NOT NULL
);

DELIMITER //
CREATE OR REPLACE PROCEDURE stp_GetUniversalLookupData()
BEGIN
    SELECT s.*,
        CASE WHEN EXISTS (SELECT 1 FROM tbl_EQSIPScripMaster e WHERE e.nMarketSegmentId = s.nMarketSegmentId
            AND e.sSeries = s.sSeries AND e.sSymbol = s.sSymbol) THEN 1 ELSE 0 END AS nIsSIP
    FROM tbl_ScripMaster s;
END//

-- Eight result sets: the first seven stand for login details that RestBL.Common doesn't read, the
-- eighth holds the user's client facility rows.
CREATE OR REPLACE PROCEDURE stp_GetODINLoginRelatedDetails(IN p_sUserId VARCHAR(50))
BEGIN
    SELECT p_sUserId AS sUserId;
    SELECT p_sUserId AS sUserId;
    SELECT p_sUserId AS sUserId;
    SELECT p_sUserId AS sUserId;
    SELECT p_sUserId AS sUserId;
    SELECT p_sUserId AS sUserId;
    SELECT p_sUserId AS sUserId;
    SELECT Type, nBitValue FROM tbl_ClientFacility WHERE sUserId = p_sUserId;
END//
DELIMITER ;

INSERT INTO tbl_ScripMaster (sSecurityDesc, nRegularLot, nMarketSegmentId, sInstrumentName, sSymbol, sSeries, nToken, sISINCode, sSector)
VALUES ('RELIANCE INDUSTRIES LTD', 1, 1, 'EQUITY', 'RELIANCE', 'EQ', 2885, 'INE002A01018', 'ENERGY'),
       ('INFOSYS LTD', 1, 1, 'EQUITY', 'INFY', 'EQ', 1594, 'INE009A01021', 'IT'),
       ('TATA STEEL LTD', 1, 2, 'EQUITY', 'TATASTEEL', 'EQ', 3499, 'INE081A01020', 'METALS');
INSERT INTO tbl_ScripMaster (sDerivitiveDesc, nRegularLot, nMarketSegmentId, nInstrumentType, nExpiryDate, sInstrumentName, sOptionType, sSymbol, nStrikePrice, nToken, nExpiryMonth)
VALUES ('nifty 26dec fut', 75, 8, 1, 1450656000, 'FUTIDX', 'XX', 'NIFTY', '-1', 35001, 12);
INSERT INTO tbl_EQSIPScripMaster VALUES (1, 'EQ', 'INFY');
INSERT INTO tbl_ClientFacility VALUES ('DEMO01', 'ORDER', 1), ('DEMO01', 'MARGIN', 4);
