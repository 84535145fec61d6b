-- 資料庫 dbo (MariaDB 代替 SQL Server)：HQ_Repair 用到的資料表
-- T-SQL 字串只以 '' 跳脫，反斜線不是跳脫字元
SET GLOBAL sql_mode = CONCAT(@@GLOBAL.sql_mode, ',NO_BACKSLASH_ESCAPES');
DROP DATABASE IF EXISTS dbo;
CREATE DATABASE dbo CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
CREATE USER IF NOT EXISTS 'hq'@'localhost' IDENTIFIED BY 'hq';
CREATE USER IF NOT EXISTS 'hq'@'127.0.0.1' IDENTIFIED BY 'hq';
GRANT ALL ON dbo.* TO 'hq'@'localhost';
GRANT ALL ON dbo.* TO 'hq'@'127.0.0.1';
USE dbo;

CREATE TABLE HQ_Repair (
    MsgId varchar(50) NOT NULL PRIMARY KEY,
    RP_UID varchar(20),
    NO_STORE varchar(10),
    RP_TYPE varchar(10),
    RP_STATUS varchar(10),
    RP_CONTENT varchar(500),
    RP_DESC varchar(500),
    RP_FACTORY varchar(50),
    RP_EXPIRY date,
    FILES varchar(1000),
    CREATE_ID varchar(50),
    CREATE_DT datetime
);
CREATE TABLE POS_storedat (
    NO_STORE varchar(10) NOT NULL PRIMARY KEY,
    NM_STORE varchar(50)
);
CREATE TABLE SYS_repairptype (
    CLASS_NO varchar(10) NOT NULL PRIMARY KEY,
    CLASS_NAME varchar(50)
);
CREATE TABLE SYS_factory (
    UNIT_NAME varchar(50) NOT NULL PRIMARY KEY
);
CREATE TABLE SYS_userdat (
    MsgId varchar(50) NOT NULL PRIMARY KEY,
    USER_ID varchar(20) NOT NULL UNIQUE,
    USER_PASSWD varchar(50),
    USER_NAME varchar(50),
    USER_DEPT varchar(50),
    USER_MEMO varchar(200),
    USER_PREM smallint,
    CREATE_ID varchar(50),
    CREATE_DT datetime,
    NO_STORE varchar(10),
    CANCEL char(1),
    TEL1 varchar(20),
    TEL2 varchar(20),
    EMAIL varchar(100),
    IMG varchar(200),
    Client_ID varchar(200)
);
-- 使用者可開啟的作業 (權限)
CREATE TABLE SYS_usermenu (
    USER_ID varchar(20) NOT NULL,
    PROC_NAME varchar(50) NOT NULL,
    PRIMARY KEY (USER_ID, PROC_NAME)
);
CREATE TABLE SYS_procdat (
    PROC_NAME varchar(50) NOT NULL PRIMARY KEY,
    PROC_TEXT varchar(100)
);
CREATE TABLE LINE_clientdoc_d (
    MsgId varchar(50) NOT NULL PRIMARY KEY,
    Client_ID varchar(50),
    PROC_NAME varchar(50),
    PROC_TEXT varchar(100),
    PROC_GROUP varchar(50),
    CREATE_ID varchar(50),
    CREATE_DT datetime
);
CREATE TABLE LineNotify (
    access_token varchar(100) NOT NULL PRIMARY KEY,
    authorize_code varchar(100),
    Client_ID varchar(50),
    CREATE_ID varchar(20),
    CREATE_DT datetime
);
