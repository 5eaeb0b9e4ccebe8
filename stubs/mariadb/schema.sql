-- Stand-in for the production SQL Server database, loaded into a local MariaDB by start.sh.
-- It drops and recreates everything, so each run starts clean: the tables of the DBModels
-- entities (same table and column names; MariaDB has no schemas, so PQ_Config and
-- PQ_ComplaintMgmt are left out), the further tables the procedures need, and one procedure
-- for each name in appsettings.json's StoredProcedures section. Routine parameters shadow
-- column names in MariaDB, so columns are always qualified by their table's alias.

DROP DATABASE IF EXISTS PQComplaint;
CREATE DATABASE PQComplaint CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE PQComplaint;

-- Tables of the DBModels entities

CREATE TABLE `USER` (
  USER_ID VARCHAR(50) NOT NULL PRIMARY KEY,
  NAME VARCHAR(100), PASSWORD VARCHAR(200), MOBILE_NUMBER VARCHAR(20), EMAIL1 VARCHAR(100),
  EMAIL2 VARCHAR(100), COUNTRY_CODE VARCHAR(10), ADDRESS VARCHAR(200), FIRST_NAME VARCHAR(50),
  MIDDLE_NAME VARCHAR(50), LAST_NAME VARCHAR(50), COMMENTS VARCHAR(500), ROLE_ID VARCHAR(50),
  CNIC VARCHAR(20), EMPLOYEE_ID VARCHAR(50), ACTIVE VARCHAR(5), CREATEDBY VARCHAR(50),
  CREATION_DATETIME VARCHAR(30), LAST_MODIFIEDBY VARCHAR(50), LAST_MODIFICATION_DATETIME VARCHAR(30),
  LAST_LOGIN_DATETIME VARCHAR(30), STATUS VARCHAR(20), PASSWORD_STATUS INT,
  PASSWORD_CHANGE_DATE VARCHAR(30), CHANGE_ATTEMPTS_TODAY INT, TEMPLATE_ID INT,
  IS_MULTI_USER VARCHAR(5), CHANGED_BY VARCHAR(50), IS_DELETED INT, ORGANIZATION VARCHAR(100),
  DEPARTMENT VARCHAR(100), OFFICE_ADDRESS VARCHAR(200), OFFICE_PHONE VARCHAR(20),
  CHECKER_PENDING INT, CHECKER_REQUEST_ID VARCHAR(50), PENDING_OPERATION VARCHAR(50),
  PASSWORD_HASHING_ALGORITHM VARCHAR(20), IS_DEFAULT INT, LANGUAGE_CODE VARCHAR(10),
  USER_TYPE VARCHAR(20), DOMAIN_GROUP VARCHAR(100), BUSINESSUNIT VARCHAR(100)
);

CREATE TABLE PERMISSION (
  PERMISSION_ID VARCHAR(50) NOT NULL PRIMARY KEY,
  NAME VARCHAR(100), PARENT_ID VARCHAR(50), DESCRIPTION VARCHAR(200), DISPLAY_NAME VARCHAR(100),
  URL VARCHAR(200), HEADING VARCHAR(100), TOOLTIP VARCHAR(200), TYPE VARCHAR(20), IS_ACTIVE INT,
  IS_DELETED INT, SORT_ORDER INT, IS_DUAL_AUTHENTICATION INT, PERMISSION_LEVEL INT,
  ICON_PATH VARCHAR(200), IS_DEFAULT VARCHAR(5), IS_MKCHK_AVAILABLE INT, IS_MKCHK_ENABLED INT,
  MASTERPORTAL_PERMISSION INT, PORTAL_DEFAULT INT
);

CREATE TABLE ROLE_PERMISSION (
  PERMISSION_ID VARCHAR(50) NOT NULL,
  ROLE_ID VARCHAR(50) NOT NULL,
  CHANGED_BY VARCHAR(50), IS_CHECKER INT, IS_READONLY INT,
  PRIMARY KEY (PERMISSION_ID, ROLE_ID)
);

CREATE TABLE ComplaintStatus (
  statusCode VARCHAR(5) NOT NULL PRIMARY KEY,
  status VARCHAR(50),
  colorCode VARCHAR(10)
);

CREATE TABLE Complaints (
  complaintID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  requestType VARCHAR(20) NOT NULL,
  categoryID INT NOT NULL,
  subcategoryID INT NOT NULL,
  accountNumber VARCHAR(50) NOT NULL,
  callbackNumber VARCHAR(50) NOT NULL,
  stakeholderDetail VARCHAR(100),
  description TEXT,
  caseID VARCHAR(50),
  cnic VARCHAR(20),
  appUserID VARCHAR(50) NOT NULL,
  userID VARCHAR(50) NOT NULL,
  createdDate DATETIME NOT NULL,
  modifiedDate DATETIME,
  statusCode VARCHAR(5),
  CONSTRAINT FK_Complaint_Status FOREIGN KEY (statusCode) REFERENCES ComplaintStatus (statusCode)
);

CREATE TABLE Documents (
  ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  complaintID INT NOT NULL,
  name VARCHAR(50) NOT NULL,
  type VARCHAR(20) NOT NULL,
  url VARCHAR(500) NOT NULL
);

-- Further tables that the procedures need

CREATE TABLE ComplaintCategories (
  categoryID INT NOT NULL PRIMARY KEY,
  categoryName VARCHAR(50) NOT NULL
);

INSERT INTO ComplaintCategories (categoryID, categoryName) VALUES
  (1, 'Electricity'), (2, 'Billing'), (3, 'New Connection'),
  (4, 'Net Metering'), (5, 'Speak Up'), (6, 'Safety Hazard');

CREATE TABLE IBC (
  ibcID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ibcName VARCHAR(100) NOT NULL
);

CREATE TABLE WorkCode (
  workCodeID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  workCode VARCHAR(20) NOT NULL,
  description VARCHAR(200)
);

CREATE TABLE ComplaintRemarks (
  remarkID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  complaintID INT NOT NULL,
  userID VARCHAR(50) NOT NULL,
  ibcID INT,
  statusCode VARCHAR(5),
  remarks TEXT,
  createdDate DATETIME NOT NULL
);

CREATE TABLE ComplaintFeedback (
  feedbackID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  complaintID INT NOT NULL,
  rating INT NOT NULL,
  comments VARCHAR(500),
  createdDate DATETIME NOT NULL
);

CREATE TABLE DeviceTokens (
  ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  employeeID VARCHAR(50) NOT NULL,
  deviceToken VARCHAR(500) NOT NULL
);

DELIMITER //

-- Complaint procedures

CREATE PROCEDURE GetComplaintStatuses()
BEGIN
  SELECT s.statusCode, s.status, s.colorCode FROM ComplaintStatus s ORDER BY s.statusCode;
END //

CREATE PROCEDURE GetComplaintDetail(IN complaintID INT)
BEGIN
  SELECT c.*, s.status, s.colorCode, cat.categoryName
    FROM Complaints c
    LEFT JOIN ComplaintStatus s ON s.statusCode = c.statusCode
    LEFT JOIN ComplaintCategories cat ON cat.categoryID = c.categoryID
   WHERE c.complaintID = complaintID;
  SELECT d.ID, d.complaintID, d.name, d.type, d.url FROM Documents d
   WHERE d.complaintID = complaintID ORDER BY d.ID;
  SELECT r.remarkID, r.complaintID, r.userID, r.ibcID, r.statusCode, r.remarks, r.createdDate
    FROM ComplaintRemarks r WHERE r.complaintID = complaintID ORDER BY r.remarkID;
  SELECT f.feedbackID, f.complaintID, f.rating, f.comments, f.createdDate
    FROM ComplaintFeedback f WHERE f.complaintID = complaintID ORDER BY f.feedbackID;
END //

-- userID makes the update; a non-NULL allocatedUserID reassigns the complaint to that user.
CREATE PROCEDURE UpdateComplaint(IN complaintID INT, IN userID VARCHAR(50), IN allocatedUserID VARCHAR(50))
BEGIN
  UPDATE Complaints c
     SET c.modifiedDate = NOW(),
         c.userID = COALESCE(allocatedUserID, c.userID)
   WHERE c.complaintID = complaintID;
END //

-- The complaints of one category assigned to userID. Every row carries responseMessage; an
-- unknown user gets the one row 'User not found'.
CREATE PROCEDURE ListCategoryComplaints(IN userID VARCHAR(50), IN categoryID INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM `USER` u WHERE u.USER_ID = userID) THEN
    SELECT 'User not found' AS responseMessage;
  ELSE
    SELECT c.complaintID, c.requestType, c.categoryID, cat.categoryName, c.subcategoryID,
           c.accountNumber, c.callbackNumber, c.stakeholderDetail, c.description, c.caseID,
           c.cnic, c.appUserID, c.userID, c.createdDate, c.modifiedDate, c.statusCode,
           s.status, s.colorCode, 'Complaint found' AS responseMessage
      FROM Complaints c
      JOIN ComplaintCategories cat ON cat.categoryID = c.categoryID
      LEFT JOIN ComplaintStatus s ON s.statusCode = c.statusCode
     WHERE c.userID = userID AND c.categoryID = categoryID
     ORDER BY c.createdDate DESC, c.complaintID DESC;
  END IF;
END //

CREATE PROCEDURE GetElectricityComplaint(IN userID VARCHAR(50)) BEGIN CALL ListCategoryComplaints(userID, 1); END //
CREATE PROCEDURE GetBillingComplaint(IN userID VARCHAR(50)) BEGIN CALL ListCategoryComplaints(userID, 2); END //
CREATE PROCEDURE GetNewConnectionComplaint(IN userID VARCHAR(50)) BEGIN CALL ListCategoryComplaints(userID, 3); END //
CREATE PROCEDURE GetNetMeteringComplaint(IN userID VARCHAR(50)) BEGIN CALL ListCategoryComplaints(userID, 4); END //
CREATE PROCEDURE GetSpeekupComplaint(IN userID VARCHAR(50)) BEGIN CALL ListCategoryComplaints(userID, 5); END //
CREATE PROCEDURE GetSafetyHazardComplaint(IN userID VARCHAR(50)) BEGIN CALL ListCategoryComplaints(userID, 6); END //

CREATE PROCEDURE GetAllIBC()
BEGIN
  SELECT i.ibcID, i.ibcName FROM IBC i ORDER BY i.ibcID;
END //

CREATE PROCEDURE GetAllWorkCode()
BEGIN
  SELECT w.workCodeID, w.workCode, w.description FROM WorkCode w ORDER BY w.workCodeID;
END //

-- Reassignment candidates: users whose role holds permissionID, less the complaint's own user.
CREATE PROCEDURE GetUsersByPermissionExcludingComplaintUser(IN complaintID INT, IN permissionID VARCHAR(50))
BEGIN
  SELECT u.USER_ID AS userID, u.NAME AS userName, u.EMAIL1 AS email, u.ROLE_ID AS roleID
    FROM `USER` u
    JOIN ROLE_PERMISSION rp ON rp.ROLE_ID = u.ROLE_ID
   WHERE rp.PERMISSION_ID = permissionID
     AND u.USER_ID NOT IN (SELECT c.userID FROM Complaints c WHERE c.complaintID = complaintID)
   ORDER BY u.USER_ID;
END //

-- Login, remarks and push notifications

-- Password arrives hashed, as AuthTokenService.ComputeHash(UserId, password) makes it.
CREATE PROCEDURE PermissionList(IN UserId VARCHAR(50), IN Password VARCHAR(200))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM `USER` u WHERE u.USER_ID = UserId AND u.PASSWORD = Password) THEN
    SELECT 'Invalid credentials' AS responseMessage;
  ELSE
    SELECT p.PARENT_ID, p.PERMISSION_ID
      FROM `USER` u
      JOIN ROLE_PERMISSION rp ON rp.ROLE_ID = u.ROLE_ID
      JOIN PERMISSION p ON p.PERMISSION_ID = rp.PERMISSION_ID
     WHERE u.USER_ID = UserId
     ORDER BY p.SORT_ORDER, p.PERMISSION_ID;
    SELECT u.NAME AS UserName, u.EMAIL1 AS Email, u.USER_ID AS userId, u.ROLE_ID AS roleID,
           u.DOMAIN_GROUP AS domainGroup
      FROM `USER` u WHERE u.USER_ID = UserId;
  END IF;
END //

-- Stores a remark; a non-NULL statusCode becomes the complaint's status.
CREATE PROCEDURE InsertComplaintRemarks(IN userID VARCHAR(50), IN complaintID INT, IN ibcID INT,
                                        IN statusCode VARCHAR(5), IN remarks TEXT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM Complaints c WHERE c.complaintID = complaintID) THEN
    SELECT '01' AS ResponseCode, 'Complaint not found.' AS ResponseMessage;
  ELSE
    INSERT INTO ComplaintRemarks (complaintID, userID, ibcID, statusCode, remarks, createdDate)
    VALUES (complaintID, userID, ibcID, statusCode, remarks, NOW());
    IF statusCode IS NOT NULL THEN
      UPDATE Complaints c SET c.statusCode = statusCode, c.modifiedDate = NOW()
       WHERE c.complaintID = complaintID;
    END IF;
    SELECT '200' AS ResponseCode, 'Remark saved successfully.' AS ResponseMessage;
  END IF;
END //

CREATE PROCEDURE GetDeviceToken(IN employeeID VARCHAR(50))
BEGIN
  SELECT d.deviceToken FROM DeviceTokens d WHERE d.employeeID = employeeID ORDER BY d.ID;
END //

-- Dashboard summaries

CREATE PROCEDURE GetComplaintYearlySummary()
BEGIN
  SELECT YEAR(c.createdDate) AS year, MONTH(c.createdDate) AS month, COUNT(*) AS totalComplaints
    FROM Complaints c
   GROUP BY YEAR(c.createdDate), MONTH(c.createdDate)
   ORDER BY year, month;
END //

CREATE PROCEDURE GetComplaintQuerySummary()
BEGIN
  SELECT c.requestType, COUNT(*) AS totalComplaints
    FROM Complaints c GROUP BY c.requestType ORDER BY c.requestType;
END //

CREATE PROCEDURE GetComplaintICEFeedbackSummary()
BEGIN
  SELECT f.rating, COUNT(*) AS totalFeedback
    FROM ComplaintFeedback f GROUP BY f.rating ORDER BY f.rating;
END //

CREATE PROCEDURE GetComplaintAgentPerformance()
BEGIN
  SELECT c.userID, COUNT(*) AS totalComplaints, SUM(c.modifiedDate IS NOT NULL) AS updatedComplaints
    FROM Complaints c GROUP BY c.userID ORDER BY c.userID;
END //

CREATE PROCEDURE GetComplaintSummaryBySubcategory()
BEGIN
  SELECT c.categoryID, cat.categoryName, c.subcategoryID, COUNT(*) AS totalComplaints
    FROM Complaints c
    LEFT JOIN ComplaintCategories cat ON cat.categoryID = c.categoryID
   GROUP BY c.categoryID, cat.categoryName, c.subcategoryID
   ORDER BY c.categoryID, c.subcategoryID;
END //

-- The complaints created from fromDate to toDate (both days included), grouped by status or
-- by category, as reportType names.
CREATE PROCEDURE GetComplaintDashboardReport(IN fromDate DATE, IN toDate DATE, IN reportType VARCHAR(20))
BEGIN
  IF reportType = 'status' THEN
    SELECT c.statusCode, s.status, COUNT(*) AS totalComplaints
      FROM Complaints c
      LEFT JOIN ComplaintStatus s ON s.statusCode = c.statusCode
     WHERE c.createdDate >= fromDate AND c.createdDate < DATE_ADD(toDate, INTERVAL 1 DAY)
     GROUP BY c.statusCode, s.status ORDER BY c.statusCode;
  ELSEIF reportType = 'category' THEN
    SELECT c.categoryID, cat.categoryName, COUNT(*) AS totalComplaints
      FROM Complaints c
      LEFT JOIN ComplaintCategories cat ON cat.categoryID = c.categoryID
     WHERE c.createdDate >= fromDate AND c.createdDate < DATE_ADD(toDate, INTERVAL 1 DAY)
     GROUP BY c.categoryID, cat.categoryName ORDER BY c.categoryID;
  ELSE
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'reportType must be status or category';
  END IF;
END //

DELIMITER ;
