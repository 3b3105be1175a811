-- ODIN database (MariaDB in place of SQL Server): the users WebAdmin reads from ODIN.
CREATE DATABASE IF NOT EXISTS ODIN;
USE ODIN;

CREATE TABLE IF NOT EXISTS tbl_ODINUser (
  sUserId VARCHAR(50) PRIMARY KEY,
  sGroupId VARCHAR(50) NOT NULL DEFAULT '',
  sUserName VARCHAR(100) NOT NULL DEFAULT '',
  sManagerIP VARCHAR(50) NOT NULL,
  nCategoryId INT NOT NULL,
  sMemberId VARCHAR(50),
  sPAN VARCHAR(20),
  sMobileNo VARCHAR(50),
  sEmail VARCHAR(200),
  sPassword VARCHAR(200) NOT NULL DEFAULT '',
  nLastModifiedTime BIGINT NOT NULL DEFAULT 0
);

DELIMITER $$

-- one manager's users in the categories (a comma list)
CREATE OR REPLACE PROCEDURE stp_ODINGetUsers(IN p_sManagerIP VARCHAR(50), IN p_sCategoryIds VARCHAR(2000))
BEGIN
  SELECT sUserId, sGroupId, sUserName, sManagerIP, nCategoryId, sMemberId, sPAN, sMobileNo, sEmail, sPassword
    FROM tbl_ODINUser WHERE sManagerIP = p_sManagerIP AND FIND_IN_SET(nCategoryId, p_sCategoryIds);
END$$

-- the passwords changed after the last sync time
CREATE OR REPLACE PROCEDURE stp_ODINGetRedisLastSyncPwd(IN p_nPwdSyncTime BIGINT)
BEGIN
  SELECT sUserId AS sLoginUserId, sGroupId AS sLoginGroupId, sPassword AS sODINPassword, nLastModifiedTime
    FROM tbl_ODINUser WHERE nLastModifiedTime > p_nPwdSyncTime;
END$$

DELIMITER ;

CREATE USER IF NOT EXISTS 'netnetadmin'@'localhost' IDENTIFIED BY 'netnetadmin';
GRANT ALL ON WebAdmin.* TO 'netnetadmin'@'localhost';
GRANT ALL ON ODIN.* TO 'netnetadmin'@'localhost';
