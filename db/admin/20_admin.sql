-- Admin database: users, operational and organisation roles, licences and model access rights
-- (cUserManager, cOpRoleManager, cOrgRoleManager, cModelManager). Parameters come in the order the
-- callers pass them; they are named p_* so that they never stand for a column of the same name.

DELIMITER $$

-- users ------------------------------------------------------------------------------------------

-- a user for a Windows SID: the existing one, else a new one
CREATE PROCEDURE AD_User_Add(IN p_NTSid varchar(255), OUT p_UserId int)
BEGIN
	SELECT MIN(Id) INTO p_UserId FROM Users WHERE NTSid = p_NTSid;
	IF p_UserId IS NULL THEN
		INSERT INTO Users (NTSid) VALUES (p_NTSid);
		SET p_UserId = LAST_INSERT_ID();
	END IF;
END$$

-- the user of a Windows SID, 0 if there is none
CREATE PROCEDURE AD_UserIdForNTUser_Get(IN p_NTSid varchar(255), OUT p_UserId int)
BEGIN
	SELECT COALESCE(MIN(Id), 0) INTO p_UserId FROM Users WHERE NTSid = p_NTSid;
END$$

-- the user with its role memberships and licences
CREATE PROCEDURE AD_User_Delete(IN p_UserId int)
BEGIN
	DELETE FROM UserOpRole WHERE UserId = p_UserId;
	DELETE FROM UserOrgRole WHERE UserId = p_UserId;
	DELETE FROM UserLicense WHERE UserId = p_UserId;
	DELETE FROM Users WHERE Id = p_UserId;
END$$

-- more than 0 when the user is an administrator
CREATE PROCEDURE AD_IsUserAdmin(IN p_UserId int, OUT p_RetVal int)
BEGIN
	SELECT COUNT(*) INTO p_RetVal FROM Users WHERE Id = p_UserId AND IsAdmin <> 0;
END$$

CREATE PROCEDURE AD_Users_Get()
BEGIN
	SELECT Id AS UserId, NTSid, Name, DefaultModelId, IsAdmin FROM Users ORDER BY Id;
END$$

CREATE PROCEDURE AD_UserOpRoles_Get(IN p_UserId int)
BEGIN
	SELECT o.Id AS OpRoleId, o.Name FROM OpRole o JOIN UserOpRole uo ON uo.OpRoleId = o.Id
	WHERE uo.UserId = p_UserId ORDER BY o.Id;
END$$

CREATE PROCEDURE AD_UserOrgRoles_Get(IN p_UserId int)
BEGIN
	SELECT o.Id AS OrgRoleId, o.Name FROM OrgRole o JOIN UserOrgRole uo ON uo.OrgRoleId = o.Id
	WHERE uo.UserId = p_UserId ORDER BY o.Id;
END$$

-- the licences the user holds: only the rows UserLicense has, nothing is made up
CREATE PROCEDURE AD_UserLicense_Get(IN p_UserId int)
BEGIN
	SELECT Id, UserId, ProductGUID FROM UserLicense WHERE UserId = p_UserId ORDER BY Id;
END$$

CREATE PROCEDURE AD_UserLicenseByProduct_Get(IN p_UserId int, IN p_ProductGUID varchar(38))
BEGIN
	SELECT Id, UserId, ProductGUID FROM UserLicense
	WHERE UserId = p_UserId AND ProductGUID = p_ProductGUID ORDER BY Id;
END$$

CREATE PROCEDURE AD_UserFromOpRoles_DeleteAll(IN p_UserId int)
BEGIN
	DELETE FROM UserOpRole WHERE UserId = p_UserId;
END$$

CREATE PROCEDURE AD_UserFromOrgRoles_DeleteAll(IN p_UserId int)
BEGIN
	DELETE FROM UserOrgRole WHERE UserId = p_UserId;
END$$

-- operational roles (the roles themselves are fixed data) -------------------------------------------

CREATE PROCEDURE AD_OpRoleUsers_Get(IN p_OpRoleId int)
BEGIN
	SELECT u.Id AS UserId, u.NTSid, u.Name FROM Users u JOIN UserOpRole uo ON uo.UserId = u.Id
	WHERE uo.OpRoleId = p_OpRoleId ORDER BY u.Id;
END$$

CREATE PROCEDURE AD_UserToOpRole_Add(IN p_OpRoleId int, IN p_UserId int)
BEGIN
	INSERT IGNORE INTO UserOpRole (UserId, OpRoleId) VALUES (p_UserId, p_OpRoleId);
END$$

CREATE PROCEDURE AD_UserFromOpRole_Delete(IN p_OpRoleId int, IN p_UserId int)
BEGIN
	DELETE FROM UserOpRole WHERE OpRoleId = p_OpRoleId AND UserId = p_UserId;
END$$

CREATE PROCEDURE AD_UsersFromOpRole_DeleteAll(IN p_OpRoleId int)
BEGIN
	DELETE FROM UserOpRole WHERE OpRoleId = p_OpRoleId;
END$$

-- organisation roles -------------------------------------------------------------------------------

CREATE PROCEDURE AD_OrganizationRole_Add(IN p_Name varchar(255), OUT p_RoleId int)
BEGIN
	INSERT INTO OrgRole (Name) VALUES (p_Name);
	SET p_RoleId = LAST_INSERT_ID();
END$$

-- the role with its memberships and model rights
CREATE PROCEDURE AD_OrgRole_Delete(IN p_OrgRoleId int)
BEGIN
	DELETE FROM UserOrgRole WHERE OrgRoleId = p_OrgRoleId;
	DELETE FROM Accesses WHERE OrganizationRoleId = p_OrgRoleId;
	DELETE FROM OrgRole WHERE Id = p_OrgRoleId;
END$$

CREATE PROCEDURE AD_OrgRole_Rename(IN p_OrgRoleId int, IN p_Name varchar(255))
BEGIN
	UPDATE OrgRole SET Name = p_Name WHERE Id = p_OrgRoleId;
END$$

CREATE PROCEDURE AD_UserToOrgRole_Add(IN p_OrgRoleId int, IN p_UserId int)
BEGIN
	INSERT IGNORE INTO UserOrgRole (UserId, OrgRoleId) VALUES (p_UserId, p_OrgRoleId);
END$$

CREATE PROCEDURE AD_UserFromOrgRole_Delete(IN p_OrgRoleId int, IN p_UserId int)
BEGIN
	DELETE FROM UserOrgRole WHERE OrgRoleId = p_OrgRoleId AND UserId = p_UserId;
END$$

-- the caller names its one parameter UserId; it holds the org role id
CREATE PROCEDURE AD_UsersFromOrgRole_DeleteAll(IN p_OrgRoleId int)
BEGIN
	DELETE FROM UserOrgRole WHERE OrgRoleId = p_OrgRoleId;
END$$

CREATE PROCEDURE AD_OrgRoleUsers_Get(IN p_OrgRoleId int)
BEGIN
	SELECT u.Id AS UserId, u.NTSid, u.Name FROM Users u JOIN UserOrgRole uo ON uo.UserId = u.Id
	WHERE uo.OrgRoleId = p_OrgRoleId ORDER BY u.Id;
END$$

-- model access rights --------------------------------------------------------------------------------

CREATE PROCEDURE AD_AccesbleModelsByOrgRole_Get(IN p_OrgRoleId int)
BEGIN
	SELECT m.Id AS ModelId, m.Name, m.Type AS ModelType, a.AccessType AS Rights FROM Accesses a
	JOIN Model m ON m.Id = a.ModelId WHERE a.OrganizationRoleId = p_OrgRoleId AND a.AccessType > 0 ORDER BY m.Id;
END$$

CREATE PROCEDURE AD_ModelOrgRoleRights_Get(IN p_ModelId int, IN p_OrgRoleId int)
BEGIN
	SELECT ModelId, OrganizationRoleId AS OrgRoleId, AccessType AS Rights FROM Accesses
	WHERE ModelId = p_ModelId AND OrganizationRoleId = p_OrgRoleId;
END$$

CREATE PROCEDURE AD_ModelOrgRoleRights_Update(IN p_ModelId int, IN p_OrgRoleId int, IN p_Rights int)
BEGIN
	INSERT INTO Accesses (ModelId, OrganizationRoleId, AccessType) VALUES (p_ModelId, p_OrgRoleId, p_Rights)
	ON DUPLICATE KEY UPDATE AccessType = p_Rights;
END$$

DELIMITER ;

-- A user's rights on a model: the highest of the rights of the org roles the user belongs to, where there are
-- any. DbName is the model database the model is registered in (ModelDatabase), NULL when it is not registered
-- there; the procedures below take the model database name and leave out the models of other model databases.
CREATE VIEW UserModelRights AS
SELECT u.Id AS UserId, u.NTSid, u.Name AS UserName, m.Id AS ModelId, m.Name AS ModelName, m.Type AS ModelType,
	d.Name AS DbName, MAX(a.AccessType) AS Rights
FROM Users u JOIN UserOrgRole uo ON uo.UserId = u.Id JOIN Accesses a ON a.OrganizationRoleId = uo.OrgRoleId
JOIN Model m ON m.Id = a.ModelId LEFT JOIN ModelDatabase d ON d.Id = m.DatabaseId
GROUP BY u.Id, u.NTSid, u.Name, m.Id, m.Name, m.Type, d.Name HAVING MAX(a.AccessType) > 0;

DELIMITER $$

CREATE PROCEDURE AD_ModelUsers_Get(IN p_ModelId int, IN p_ModelDb varchar(255))
BEGIN
	SELECT UserId, NTSid, UserName, Rights FROM UserModelRights
	WHERE ModelId = p_ModelId AND COALESCE(DbName, p_ModelDb) = p_ModelDb ORDER BY UserId;
END$$

CREATE PROCEDURE AD_RightsByModel_Get(IN p_ModelDb varchar(255), IN p_ModelId int)
BEGIN
	SELECT UserId, NTSid, UserName, ModelId, ModelName, ModelType, Rights FROM UserModelRights
	WHERE ModelId = p_ModelId AND COALESCE(DbName, p_ModelDb) = p_ModelDb ORDER BY UserId;
END$$

CREATE PROCEDURE AD_RightsByUser_Get(IN p_UserId int, IN p_ModelDb varchar(255))
BEGIN
	SELECT UserId, NTSid, UserName, ModelId, ModelName, ModelType, Rights FROM UserModelRights
	WHERE UserId = p_UserId AND COALESCE(DbName, p_ModelDb) = p_ModelDb ORDER BY ModelId;
END$$

CREATE PROCEDURE AD_Rights_Get(IN p_ModelDb varchar(255))
BEGIN
	SELECT UserId, NTSid, UserName, ModelId, ModelName, ModelType, Rights FROM UserModelRights
	WHERE COALESCE(DbName, p_ModelDb) = p_ModelDb ORDER BY UserId, ModelId;
END$$

CREATE PROCEDURE AD_RightsByType_Get(IN p_ModelDb varchar(255), IN p_ModelType int)
BEGIN
	SELECT UserId, NTSid, UserName, ModelId, ModelName, ModelType, Rights FROM UserModelRights
	WHERE ModelType = p_ModelType AND COALESCE(DbName, p_ModelDb) = p_ModelDb ORDER BY UserId, ModelId;
END$$

CREATE PROCEDURE AD_RightsByUserAndType_Get(IN p_ModelDb varchar(255), IN p_UserId int, IN p_ModelType int)
BEGIN
	SELECT UserId, NTSid, UserName, ModelId, ModelName, ModelType, Rights FROM UserModelRights
	WHERE UserId = p_UserId AND ModelType = p_ModelType AND COALESCE(DbName, p_ModelDb) = p_ModelDb
	ORDER BY ModelId;
END$$

DELIMITER ;

-- GetRightsForModelsByUser's joins name their tables as QG/SchemaMap.cs maps the tABC* members:
-- tABCOrgRole is UserOrgRole, tABCAccessesOrgRole is Users, tABCModelProperties is Model, and the views
-- below are the others. Both joins keep the accesses of type 0 and give their highest type as Rights; here
-- the type is 0 where the org role has rights on the model (Accesses.AccessType > 0), else 1.

-- tABCAccesses: the models' accesses through org roles
CREATE VIEW ABCAccesses AS
SELECT ModelId, OrganizationRoleId, CASE WHEN AccessType > 0 THEN 0 ELSE 1 END AS AccessType FROM Accesses;

-- tABCModelAccesses: the same for each member of the org role
CREATE VIEW ABCModelAccesses AS
SELECT a.ModelId, uo.UserId, CASE WHEN a.AccessType > 0 THEN 0 ELSE 1 END AS AccessType
FROM Accesses a JOIN UserOrgRole uo ON uo.OrgRoleId = a.OrganizationRoleId;

-- tABCUsers: joined on a model id, gives that model id as DefaultModelId (the result's ModelId)
CREATE VIEW ABCUsers AS
SELECT Id, Id AS DefaultModelId FROM Model;

-- tABCModels: models have no owner or folder here, so the where clause's owner branch finds none
CREATE VIEW ABCModels AS
SELECT Id AS ModelId, Name, CAST(NULL AS SIGNED) AS FolderType, CAST(NULL AS SIGNED) AS UserId FROM Model;
