-- Stand-in for the WebAdmin database (SQL Server) on MariaDB: the user master with its segments, and
-- the EQSIP schemes with their scrips, and the procedures that read them.
CREATE OR REPLACE TABLE tbl_WAUser (
    sUserId VARCHAR(50) NOT NULL PRIMARY KEY, sGroupId VARCHAR(50) NOT NULL, sUserCode VARCHAR(50),
    sGroupCode VARCHAR(50), sUserName VARCHAR(100), sTemplateId VARCHAR(50), bLoginThroughOdin TINYINT(1) NOT NULL,
    bOdinUser TINYINT(1) NOT NULL, bSSOEnabled TINYINT(1) NOT NULL, sSSOAPPId VARCHAR(50), sManagerVersion VARCHAR(20),
    sUserUniqueId VARCHAR(50), nOdinCategory INT NOT NULL, sNewsCategories VARCHAR(200)
);

-- One row a segment of the user: mapped segment id, and "ON" or "OFF" for trading and for login.
CREATE OR REPLACE TABLE tbl_WAUserSegment (
    sUserId VARCHAR(50) NOT NULL, nMarketSegmentId INT NOT NULL, sExchangeAllowed VARCHAR(3) NOT NULL,
    sLoginAllowed VARCHAR(3) NOT NULL
);

CREATE OR REPLACE TABLE tbl_WAEQSIPScheme (
    nSchemeId INT NOT NULL PRIMARY KEY, sSchemeName VARCHAR(100) NOT NULL
);

CREATE OR REPLACE TABLE tbl_WAEQSIPSchemeScrip (
    nSchemeId INT NOT NULL, nExchangeId INT NOT NULL, sSeries VARCHAR(10) NOT NULL, sSymbol VARCHAR(50) NOT NULL
);

DELIMITER //
CREATE OR REPLACE PROCEDURE stp_WAGetUserDetails(IN p_sUserId VARCHAR(50))
BEGIN
    SELECT * FROM tbl_WAUser WHERE sUserId = p_sUserId;
    SELECT nMarketSegmentId, sExchangeAllowed, sLoginAllowed FROM tbl_WAUserSegment WHERE sUserId = p_sUserId;
END//

CREATE OR REPLACE PROCEDURE stp_WAEQSIPGetScripsForScheme()
BEGIN
    SELECT nSchemeId, sSchemeName FROM tbl_WAEQSIPScheme;
    SELECT nSchemeId, nExchangeId, sSeries, sSymbol FROM tbl_WAEQSIPSchemeScrip;
END//
DELIMITER ;

INSERT INTO tbl_WAUser VALUES ('DEMO01', 'GRP01', 'UC01', 'GC01', 'Demo User', 'TPL01', 1, 1, 1, 'APP01', '1.0', 'U0001', 2, 'MARKETS');
INSERT INTO tbl_WAUserSegment VALUES ('DEMO01', 1, 'ON', 'ON'), ('DEMO01', 8, 'ON', 'OFF'), ('DEMO01', 64, 'OFF', 'ON');
INSERT INTO tbl_WAEQSIPScheme VALUES (1, 'Monthly SIP');
INSERT INTO tbl_WAEQSIPSchemeScrip VALUES (1, 1, 'EQ', 'INFY');
