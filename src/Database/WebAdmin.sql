-- WebAdmin database (MariaDB in place of SQL Server): tables and stored procedures the scheduler calls.
-- Loading it again keeps the data: tables are created when missing, procedures replaced.
CREATE DATABASE IF NOT EXISTS WebAdmin;
USE WebAdmin;

-- settings of each product (the scheduler is product 12)
CREATE TABLE IF NOT EXISTS tbl_WAConfigParams (
  nProductId INT NOT NULL,
  sParamName VARCHAR(100) NOT NULL,
  sParamValue VARCHAR(500) NOT NULL,
  PRIMARY KEY (nProductId, sParamName)
);
INSERT IGNORE INTO tbl_WAConfigParams VALUES
  (12, 'EXCEPTION_STACKTRACE_STATUS', 'ON'),
  (12, 'SMTP_SERVER_IPADDR', 'localhost'),
  (12, 'SMTP_SERVER_PORT', '2525'),
  (12, 'SMTP_SSL_FLAG', 'false'),
  (12, 'SMTP_SERVER_USENAME', 'scheduler'),
  (12, 'SMTP_SERVER_PASSWORD', 'scheduler'),
  (12, 'SMTP_DELIVERY_IIS_STATUS', 'N'),
  (12, 'SMTP_RESETPASSMAIL_FROM', 'scheduler@localhost');

-- ODIN managers, with the connection string of each one's ODIN database
CREATE TABLE IF NOT EXISTS tbl_WAManager (
  sManagerIP VARCHAR(50) PRIMARY KEY,
  sManagerName VARCHAR(100) NOT NULL,
  sOdinDSNString VARCHAR(500) NOT NULL DEFAULT ''
);

-- user migration templates, their managers and categories, and the schedules that run them
CREATE TABLE IF NOT EXISTS tbl_WAMigrationTemplate (
  nTemplateId INT AUTO_INCREMENT PRIMARY KEY,
  sTemplateName VARCHAR(100) NOT NULL UNIQUE,
  bOverwriteManagerIP BOOL NOT NULL DEFAULT 0,
  bOverwriteMemberId BOOL NOT NULL DEFAULT 0,
  bGeneratePTN BOOL NOT NULL DEFAULT 0,
  bSendPassword BOOL NOT NULL DEFAULT 0,
  bManagerShiftSendPassword BOOL NOT NULL DEFAULT 0,
  bMigrateMapping BOOL NOT NULL DEFAULT 0,
  bPAN BOOL NOT NULL DEFAULT 1,
  bMobile BOOL NOT NULL DEFAULT 1,
  bMail BOOL NOT NULL DEFAULT 1,
  nGeneralSettingsTemplateId INT NOT NULL DEFAULT 0,
  bGroupSync BOOL NOT NULL DEFAULT 0,
  sEmailLogTo VARCHAR(200) NOT NULL DEFAULT ''
);
CREATE TABLE IF NOT EXISTS tbl_WAMigrationTemplateManager (
  nTemplateId INT NOT NULL,
  sManagerIP VARCHAR(50) NOT NULL,
  PRIMARY KEY (nTemplateId, sManagerIP)
);
CREATE TABLE IF NOT EXISTS tbl_WAMigrationTemplateCategory (
  nTemplateId INT NOT NULL,
  nCategoryId INT NOT NULL,
  PRIMARY KEY (nTemplateId, nCategoryId)
);
-- nModeId 1 Daily, 2 Multiple; times as HH:mm
CREATE TABLE IF NOT EXISTS tbl_WAUserMigrationSchedule (
  nScheduleId INT AUTO_INCREMENT PRIMARY KEY,
  sScheduleName VARCHAR(100) NOT NULL,
  nModeId INT NOT NULL,
  sStartTime VARCHAR(5) NOT NULL,
  sEndTime VARCHAR(5) NOT NULL,
  sPollIntervalTime VARCHAR(5) NOT NULL,
  nTemplateId INT NOT NULL,
  bActive BOOL NOT NULL DEFAULT 1
);

-- WebAdmin's users
CREATE TABLE IF NOT EXISTS tbl_WAUser (
  nId INT AUTO_INCREMENT PRIMARY KEY,
  sUserId VARCHAR(50) NOT NULL UNIQUE,
  sGroupId VARCHAR(50) NOT NULL DEFAULT '',
  sUserName VARCHAR(100) NOT NULL DEFAULT '',
  sManagerIP VARCHAR(50) NOT NULL DEFAULT '',
  nCategoryId INT NOT NULL DEFAULT 0,
  sMemberId VARCHAR(50),
  sPAN VARCHAR(20),
  sMobileNo VARBINARY(100),
  sEmail VARBINARY(200),
  sPassword VARCHAR(200) NOT NULL DEFAULT '',
  nProductAllowed INT NOT NULL DEFAULT 1,
  sTemplateId VARCHAR(50),
  nGeneralSettingsTemplateId INT NOT NULL DEFAULT 0,
  b2FAEnabled BOOL NOT NULL DEFAULT 0,
  s2FAMode VARCHAR(20) NOT NULL DEFAULT '',
  s2FAValue VARCHAR(200) NOT NULL DEFAULT '',
  sMigrationTransactionId VARCHAR(100),
  sLastModifiedBy VARCHAR(50),
  dtLastModified DATETIME
);

-- users read from ODIN by a migration transaction; nStatus 0 read, 1 migrated, 2 failed
CREATE TABLE IF NOT EXISTS tbl_WABulkMigratedUser (
  nId INT AUTO_INCREMENT PRIMARY KEY,
  sTransactionId VARCHAR(100) NOT NULL,
  sUpdateAction VARCHAR(20) NOT NULL,
  sUserId VARCHAR(50) NOT NULL,
  sGroupId VARCHAR(50),
  sUserName VARCHAR(100),
  sManagerIP VARCHAR(50) NOT NULL,
  nCategoryId INT NOT NULL,
  sMemberId VARCHAR(50),
  sPAN VARCHAR(20),
  sMobileNo VARCHAR(50),
  sEmail VARCHAR(200),
  sPassword VARCHAR(200),
  nStatus INT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_WAMigrationErrorLog (
  nId INT AUTO_INCREMENT PRIMARY KEY,
  sTransactionId VARCHAR(100) NOT NULL,
  sUserId VARCHAR(50) NOT NULL,
  sGroupId VARCHAR(50),
  sManagerIP VARCHAR(50),
  sErrorMessage VARCHAR(500) NOT NULL,
  dtCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- BOD migrations of one manager's users; nStatus 1 pending, 2 in progress, 3 done
CREATE TABLE IF NOT EXISTS tbl_WAMigrationControl (
  sTransactionId VARCHAR(100) NOT NULL,
  sManagerIP VARCHAR(50) NOT NULL,
  nStatus INT NOT NULL,
  sAction CHAR(1) NOT NULL DEFAULT 'I',
  dtUpdated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (sTransactionId, sManagerIP)
);

-- uploads to the cache service; nStatus 1 failed, 2 in progress, 3 completed; nProcessedCount the last nId uploaded
CREATE TABLE IF NOT EXISTS tbl_WARedisUploadStatus (
  sUploadType VARCHAR(50) NOT NULL,
  sTransactionId VARCHAR(100) NOT NULL,
  nStatus INT NOT NULL,
  nProcessedCount INT NOT NULL DEFAULT 0,
  dtUpdated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PRIMARY KEY (sUploadType, sTransactionId)
);

-- SI templates, with the ODIN database and OM IP their passwords are synced from
CREATE TABLE IF NOT EXISTS tbl_WASITemplate (
  sTemplateId VARCHAR(50) PRIMARY KEY,
  sTemplateName VARCHAR(100) NOT NULL,
  sOCOdinDSNString VARCHAR(500) NOT NULL DEFAULT '',
  sOMIP VARCHAR(50) NOT NULL DEFAULT '',
  nPwdSyncTime BIGINT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_WABulkRedisLastSyncPwd (
  sLoginUserId VARCHAR(50) NOT NULL,
  sLoginGroupId VARCHAR(50) NOT NULL,
  sODINPassword VARCHAR(200) NOT NULL,
  nLastModifiedTime BIGINT NOT NULL
);

-- data kept in the cache service besides users, the events that sync it (nStatus 0 pending, 1 done)
-- and the requests the cache service did not take
CREATE TABLE IF NOT EXISTS tbl_WAColumnPreference (
  nId INT AUTO_INCREMENT PRIMARY KEY,
  sUserId VARCHAR(50) NOT NULL,
  sScreenName VARCHAR(100) NOT NULL,
  sColumns VARCHAR(2000) NOT NULL
);
CREATE TABLE IF NOT EXISTS tbl_WAColumnDetails (
  nId INT AUTO_INCREMENT PRIMARY KEY,
  sScreenName VARCHAR(100) NOT NULL,
  sColumnName VARCHAR(100) NOT NULL,
  nColumnOrder INT NOT NULL
);
CREATE TABLE IF NOT EXISTS tbl_WARedisDataSyncStatus (
  nEventId INT PRIMARY KEY,
  sEventName VARCHAR(100) NOT NULL,
  nStatus INT NOT NULL DEFAULT 0
);
INSERT IGNORE INTO tbl_WARedisDataSyncStatus VALUES (1, 'SI Templates', 0), (2, 'Column Preference', 0), (3, 'Column Details', 0);
CREATE TABLE IF NOT EXISTS tbl_WARedisFailedRequest (
  nId INT AUTO_INCREMENT PRIMARY KEY,
  sType VARCHAR(50) NOT NULL,
  sKey VARCHAR(200) NOT NULL,
  sValue LONGTEXT NOT NULL,
  dtCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER $$

CREATE OR REPLACE PROCEDURE stp_WAGetConfigParams(IN p_nProductId INT)
BEGIN
  SELECT sParamName, sParamValue FROM tbl_WAConfigParams WHERE nProductId = p_nProductId;
END$$

-- the schedules, then nCount: the managers with an ODIN connection
CREATE OR REPLACE PROCEDURE stp_WAGetUserMigrationSchedule(IN p_nScheduleId INT, IN p_bActiveOnly BOOL)
BEGIN
  SELECT s.nScheduleId, s.sScheduleName, s.nModeId, s.sStartTime, s.sEndTime, s.sPollIntervalTime, s.nTemplateId, t.sTemplateName
    FROM tbl_WAUserMigrationSchedule s JOIN tbl_WAMigrationTemplate t ON t.nTemplateId = s.nTemplateId
   WHERE (p_nScheduleId = 0 OR s.nScheduleId = p_nScheduleId) AND (NOT p_bActiveOnly OR s.bActive);
  SELECT COUNT(*) AS nCount FROM tbl_WAManager WHERE sOdinDSNString <> '';
END$$

-- the template found by id or name, its manager IPs, its categories
CREATE OR REPLACE PROCEDURE stp_WAGetMigrationTemplate(IN p_nTemplateId INT, IN p_sTemplateName VARCHAR(100))
BEGIN
  DECLARE v_nTemplateId INT;
  SELECT nTemplateId INTO v_nTemplateId FROM tbl_WAMigrationTemplate
   WHERE nTemplateId = p_nTemplateId OR sTemplateName = p_sTemplateName LIMIT 1;
  SELECT * FROM tbl_WAMigrationTemplate WHERE nTemplateId = v_nTemplateId;
  SELECT sManagerIP FROM tbl_WAMigrationTemplateManager WHERE nTemplateId = v_nTemplateId;
  SELECT nCategoryId FROM tbl_WAMigrationTemplateCategory WHERE nTemplateId = v_nTemplateId;
END$$

CREATE OR REPLACE PROCEDURE stp_WATruncateBulkMigratedUserData()
BEGIN
  TRUNCATE TABLE tbl_WABulkMigratedUser;
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetManagerODINDSN(IN p_sManagerIP VARCHAR(50))
BEGIN
  SELECT sOdinDSNString FROM tbl_WAManager WHERE sManagerIP = p_sManagerIP;
END$$

CREATE OR REPLACE PROCEDURE stp_WAInsertBulkMigratedUser(IN p_sTransactionId VARCHAR(100), IN p_sUpdateAction VARCHAR(20), IN p_sUserId VARCHAR(50),
  IN p_sGroupId VARCHAR(50), IN p_sUserName VARCHAR(100), IN p_sManagerIP VARCHAR(50), IN p_nCategoryId INT, IN p_sMemberId VARCHAR(50),
  IN p_sPAN VARCHAR(20), IN p_sMobileNo VARCHAR(50), IN p_sEmail VARCHAR(200), IN p_sPassword VARCHAR(200))
BEGIN
  INSERT INTO tbl_WABulkMigratedUser (sTransactionId, sUpdateAction, sUserId, sGroupId, sUserName, sManagerIP, nCategoryId, sMemberId, sPAN, sMobileNo, sEmail, sPassword)
  VALUES (p_sTransactionId, p_sUpdateAction, p_sUserId, p_sGroupId, p_sUserName, p_sManagerIP, p_nCategoryId, p_sMemberId, p_sPAN, p_sMobileNo, p_sEmail, p_sPassword);
END$$

-- Moves the transaction's bulk rows into tbl_WAUser. A user held by another manager is not moved unless
-- the manager IP may be overwritten; the member id is kept unless it may be overwritten; PAN, mobile and
-- e-mail are taken only when their flags are Y. Returns the error rows, then nCount, the users migrated;
-- only one empty result when the transaction read no user.
CREATE OR REPLACE PROCEDURE stp_WAMigrateSelectedUserList(IN p_sTransactionId VARCHAR(100), IN p_cOverwriteManagerIP CHAR(1),
  IN p_cOverwriteMemberId CHAR(1), IN p_cPAN CHAR(1), IN p_cMobile CHAR(1), IN p_cMail CHAR(1),
  IN p_sGeneralSettingsTemplateId VARCHAR(20), IN p_sBy VARCHAR(50))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM tbl_WABulkMigratedUser WHERE sTransactionId = p_sTransactionId) THEN
    SELECT sUserId, sErrorMessage FROM tbl_WAMigrationErrorLog WHERE 1 = 0;
  ELSE
    UPDATE tbl_WABulkMigratedUser b JOIN tbl_WAUser u ON u.sUserId = b.sUserId
       SET b.nStatus = 2
     WHERE b.sTransactionId = p_sTransactionId AND p_cOverwriteManagerIP <> 'Y' AND u.sManagerIP <> b.sManagerIP;
    INSERT INTO tbl_WAMigrationErrorLog (sTransactionId, sUserId, sGroupId, sManagerIP, sErrorMessage)
    SELECT p_sTransactionId, b.sUserId, b.sGroupId, b.sManagerIP, CONCAT('User exists under Manager IP ', u.sManagerIP)
      FROM tbl_WABulkMigratedUser b JOIN tbl_WAUser u ON u.sUserId = b.sUserId
     WHERE b.sTransactionId = p_sTransactionId AND b.nStatus = 2;
    INSERT INTO tbl_WAUser (sUserId, sGroupId, sUserName, sManagerIP, nCategoryId, sMemberId, sPAN, sMobileNo, sEmail, sPassword,
                            nGeneralSettingsTemplateId, sMigrationTransactionId, sLastModifiedBy, dtLastModified)
    SELECT b.sUserId, b.sGroupId, b.sUserName, b.sManagerIP, b.nCategoryId, b.sMemberId,
           IF(p_cPAN = 'Y', b.sPAN, NULL), IF(p_cMobile = 'Y', CAST(b.sMobileNo AS BINARY), NULL), IF(p_cMail = 'Y', CAST(b.sEmail AS BINARY), NULL),
           b.sPassword, p_sGeneralSettingsTemplateId, p_sTransactionId, p_sBy, NOW()
      FROM tbl_WABulkMigratedUser b
     WHERE b.sTransactionId = p_sTransactionId AND b.nStatus = 0
    ON DUPLICATE KEY UPDATE sGroupId = VALUES(sGroupId), sUserName = VALUES(sUserName), sManagerIP = VALUES(sManagerIP),
           nCategoryId = VALUES(nCategoryId), sMemberId = IF(p_cOverwriteMemberId = 'Y', VALUES(sMemberId), tbl_WAUser.sMemberId),
           sPAN = IF(p_cPAN = 'Y', VALUES(sPAN), tbl_WAUser.sPAN), sMobileNo = IF(p_cMobile = 'Y', VALUES(sMobileNo), tbl_WAUser.sMobileNo),
           sEmail = IF(p_cMail = 'Y', VALUES(sEmail), tbl_WAUser.sEmail), sPassword = VALUES(sPassword),
           nGeneralSettingsTemplateId = VALUES(nGeneralSettingsTemplateId), sMigrationTransactionId = VALUES(sMigrationTransactionId),
           sLastModifiedBy = VALUES(sLastModifiedBy), dtLastModified = VALUES(dtLastModified);
    UPDATE tbl_WABulkMigratedUser SET nStatus = 1 WHERE sTransactionId = p_sTransactionId AND nStatus = 0;
    SELECT sUserId, sGroupId, sManagerIP, sErrorMessage FROM tbl_WAMigrationErrorLog WHERE sTransactionId = p_sTransactionId;
    SELECT COUNT(*) AS nCount FROM tbl_WABulkMigratedUser WHERE sTransactionId = p_sTransactionId AND nStatus = 1;
  END IF;
END$$

-- one row per manager of the last migration; the 8th column is the manager's ODIN connection
CREATE OR REPLACE PROCEDURE stp_WAGetManagerDetails(IN p_sManagerIPs VARCHAR(2000), IN p_sCategoryIds VARCHAR(2000))
BEGIN
  SELECT m.sManagerIP AS `Manager IP`, m.sManagerName AS `Manager Name`, p_sCategoryIds AS `Categories`,
         (SELECT COUNT(*) FROM tbl_WABulkMigratedUser b WHERE b.sManagerIP = m.sManagerIP) AS `Users Read From ODIN`,
         (SELECT COUNT(*) FROM tbl_WABulkMigratedUser b WHERE b.sManagerIP = m.sManagerIP AND b.nStatus = 1) AS `Users Migrated`,
         (SELECT COUNT(*) FROM tbl_WABulkMigratedUser b WHERE b.sManagerIP = m.sManagerIP AND b.nStatus = 2) AS `Users Failed`,
         (SELECT COUNT(*) FROM tbl_WAUser u WHERE u.sManagerIP = m.sManagerIP) AS `Users In WebAdmin`,
         m.sOdinDSNString AS `ODIN Connection`
    FROM tbl_WAManager m WHERE FIND_IN_SET(m.sManagerIP, p_sManagerIPs);
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetMigrationErrorLog(IN p_sUserId VARCHAR(50), IN p_sTransactionId VARCHAR(100))
BEGIN
  SELECT sUserId AS `User Id`, sGroupId AS `Group Id`, sManagerIP AS `Manager IP`, sErrorMessage AS `Error`, dtCreated AS `Time`
    FROM tbl_WAMigrationErrorLog
   WHERE sTransactionId = p_sTransactionId AND (p_sUserId = '' OR sUserId = p_sUserId);
END$$

-- the controls to pick up: pending ones, and at start (-1) those left in progress
CREATE OR REPLACE PROCEDURE stp_WAGetMigrationControlDetails(IN p_nType INT)
BEGIN
  SELECT sTransactionId, sManagerIP FROM tbl_WAMigrationControl WHERE nStatus = 1 OR (p_nType = -1 AND nStatus = 2);
END$$

CREATE OR REPLACE PROCEDURE stp_WAInsertUpdateMigrationControl(IN p_sTransactionId VARCHAR(100), IN p_sManagerIP VARCHAR(50), IN p_nStatus INT, IN p_cAction CHAR(1))
BEGIN
  INSERT INTO tbl_WAMigrationControl (sTransactionId, sManagerIP, nStatus, sAction) VALUES (p_sTransactionId, p_sManagerIP, p_nStatus, p_cAction)
  ON DUPLICATE KEY UPDATE nStatus = p_nStatus, sAction = p_cAction, dtUpdated = NOW();
END$$

CREATE OR REPLACE PROCEDURE stp_WAUpdateRedisUploadTypeStatus(IN p_sUploadType VARCHAR(50), IN p_sTransactionId VARCHAR(100), IN p_nStatus INT, IN p_nProcessedTill INT)
BEGIN
  INSERT INTO tbl_WARedisUploadStatus (sUploadType, sTransactionId, nStatus, nProcessedCount) VALUES (p_sUploadType, p_sTransactionId, p_nStatus, p_nProcessedTill)
  ON DUPLICATE KEY UPDATE nStatus = p_nStatus, nProcessedCount = p_nProcessedTill, dtUpdated = NOW();
END$$

-- the uploads to pick up again: failed ones, and at start (-1) those left in progress
CREATE OR REPLACE PROCEDURE stp_WAGetRedisControlDetails(IN p_nType INT)
BEGIN
  SELECT sTransactionId, nProcessedCount, sUploadType FROM tbl_WARedisUploadStatus WHERE nStatus = 1 OR (p_nType = -1 AND nStatus = 2);
END$$

-- the users an upload type sends, after the last nId uploaded: UserMigration those of the migration
-- transaction, UserTemplateMapping those with an SI template, every other type all users
CREATE OR REPLACE PROCEDURE stp_WAGetRedisUploadTypeDetails(IN p_sUploadType VARCHAR(50), IN p_sTransactionId VARCHAR(100), IN p_nUploadedTill INT)
BEGIN
  SELECT nId, sUserId, sGroupId, sUserName, sManagerIP, nCategoryId, sMemberId, sPAN, sPassword, sTemplateId, sMobileNo, sEmail,
         nProductAllowed, sUserId AS sDealerId, b2FAEnabled, s2FAMode, s2FAValue
    FROM tbl_WAUser
   WHERE nId > p_nUploadedTill
     AND (p_sUploadType <> 'UserMigration' OR sMigrationTransactionId = p_sTransactionId)
     AND (p_sUploadType <> 'UserTemplateMapping' OR sTemplateId IS NOT NULL)
   ORDER BY nId;
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetAllTemplatesName()
BEGIN
  SELECT sTemplateId, sTemplateName FROM tbl_WASITemplate;
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetRedisLastSyncTime(IN p_sTemplateId VARCHAR(50))
BEGIN
  SELECT nPwdSyncTime AS dtPwdSyncTime FROM tbl_WASITemplate WHERE sTemplateId = p_sTemplateId;
  SELECT sOCOdinDSNString, sOMIP FROM tbl_WASITemplate WHERE sTemplateId = p_sTemplateId;
END$$

-- takes the ODIN passwords copied into tbl_WABulkRedisLastSyncPwd for the template's users of that OM
CREATE OR REPLACE PROCEDURE stp_WAProcessRedisLastSyncPwd(IN p_sTemplateId VARCHAR(50), IN p_sOMIP VARCHAR(50))
BEGIN
  UPDATE tbl_WAUser u JOIN tbl_WABulkRedisLastSyncPwd b ON b.sLoginUserId = u.sUserId AND b.sLoginGroupId = u.sGroupId
     SET u.sPassword = b.sODINPassword, u.dtLastModified = NOW()
   WHERE u.sTemplateId = p_sTemplateId AND u.sManagerIP = p_sOMIP;
  UPDATE tbl_WASITemplate SET nPwdSyncTime = (SELECT COALESCE(MAX(nLastModifiedTime), nPwdSyncTime) FROM tbl_WABulkRedisLastSyncPwd)
   WHERE sTemplateId = p_sTemplateId;
  DELETE FROM tbl_WABulkRedisLastSyncPwd;
END$$

-- after a template's sync, queues the users' upload when a user of the template changed since it was last queued
CREATE OR REPLACE PROCEDURE stp_WAPrepareRedisSyncData(IN p_sTemplateId VARCHAR(50))
BEGIN
  IF EXISTS (SELECT 1 FROM tbl_WAUser WHERE sTemplateId = p_sTemplateId AND dtLastModified >
             (SELECT COALESCE(MAX(dtUpdated), '1970-01-01') FROM tbl_WARedisUploadStatus WHERE sUploadType = 'User' AND sTransactionId = CONCAT('SYNC_', p_sTemplateId))) THEN
    CALL stp_WAUpdateRedisUploadTypeStatus('User', CONCAT('SYNC_', p_sTemplateId), 1, 0);
  END IF;
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetRedisDataSyncStatus()
BEGIN
  SELECT nEventId, sEventName FROM tbl_WARedisDataSyncStatus WHERE nStatus = 0 ORDER BY nEventId;
END$$

CREATE OR REPLACE PROCEDURE stp_WASetRedisDataSyncStatus(IN p_sEventIds VARCHAR(200))
BEGIN
  UPDATE tbl_WARedisDataSyncStatus SET nStatus = 1 WHERE FIND_IN_SET(nEventId, p_sEventIds);
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetSITemplates()
BEGIN
  SELECT sTemplateId, sTemplateName FROM tbl_WASITemplate;
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetColumnPreference()
BEGIN
  SELECT sUserId, sScreenName, sColumns FROM tbl_WAColumnPreference;
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetColumnDetails(IN p_sScreenName VARCHAR(100))
BEGIN
  SELECT sScreenName, sColumnName, nColumnOrder FROM tbl_WAColumnDetails
   WHERE p_sScreenName IS NULL OR sScreenName = p_sScreenName ORDER BY sScreenName, nColumnOrder;
END$$

CREATE OR REPLACE PROCEDURE stp_WAInsertRedisFailedRequest(IN p_sType VARCHAR(50), IN p_sKey VARCHAR(200), IN p_sValue LONGTEXT)
BEGIN
  INSERT INTO tbl_WARedisFailedRequest (sType, sKey, sValue) VALUES (p_sType, p_sKey, p_sValue);
END$$

CREATE OR REPLACE PROCEDURE stp_WAGetRedisFailedRequests()
BEGIN
  SELECT nId, sType, sKey, sValue FROM tbl_WARedisFailedRequest ORDER BY nId;
END$$

CREATE OR REPLACE PROCEDURE stp_WADeleteRedisFailedRequest(IN p_nId INT)
BEGIN
  DELETE FROM tbl_WARedisFailedRequest WHERE nId = p_nId;
END$$

DELIMITER ;
