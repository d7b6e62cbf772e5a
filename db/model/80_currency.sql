-- Currencies (CurrencyUpdate) and the workspace (Workspace): procedures of the model database.
-- Parameters come in the order the callers pass their DBParameters (binding is positional).
-- The workspace callers send "@#$&" for an empty string; the procedures store it as ''.
DELIMITER $$

-- CurrencyUpdate.AddCurrencyDefinition: the new definition's id in pId
CREATE PROCEDURE MT_CurrencyDefinition_Add(IN pName varchar(255), IN pFullName varchar(255), IN pCode varchar(16),
	IN pISONumber int, IN pSymbol varchar(16), IN pSubUnits double, IN pSubCurrName varchar(255),
	IN pStartDate datetime, IN pEndDate datetime, IN pIsOfficialRegimeCurr int, OUT pId int)
BEGIN
	INSERT INTO CurrencyDefinition (Name, FullName, Code, ISONumber, SymbolString, SubUnits, SubCurrencyName,
		StartDate, EndDate, IsOfficialRegimeCurrency)
	VALUES (pName, pFullName, pCode, pISONumber, pSymbol, pSubUnits, pSubCurrName, pStartDate, pEndDate,
		COALESCE(pIsOfficialRegimeCurr, 0));
	SET pId = LAST_INSERT_ID();
END$$

-- CurrencyUpdate.AddCurrencyRate
CREATE PROCEDURE MT_CurrencyRate_Add(IN pCodeFrom varchar(16), IN pCodeTo varchar(16), IN pPeriodId int,
	IN pScenarioId int, IN pOrigin smallint, IN pRate double)
BEGIN
	INSERT INTO CurrencyRate (CyFrom, CyTo, PeriodId, ScenarioId, Origin, Rate)
	VALUES (pCodeFrom, pCodeTo, pPeriodId, pScenarioId, pOrigin, pRate);
END$$

-- Workspace.CreateWSItem: a node under pParentId owned by pUserId, for a new object (WksModels row) or, when
-- pExistingObjectId > 0, for that existing object (a shortcut). The node's Type is the folder type for folders
-- (11, user folder, or a WksFolderTypes id) and NULL for the items (models, prices...), whose type is the object's.
CREATE PROCEDURE WS_Item_Create(IN pType int, IN pName varchar(255), IN pDescription varchar(1024), IN pDefinition longtext,
	IN pDefaultModel int, IN pExistingObjectId int, IN pParentId int, IN pUserId int, OUT pNewNodeId int)
BEGIN
	DECLARE vObjectId int DEFAULT pExistingObjectId;
	DECLARE vNodeType int DEFAULT NULL;
	IF pDefinition = '@#$&' THEN SET pDefinition = ''; END IF;
	IF pType = 11 OR EXISTS (SELECT 1 FROM WksFolderTypes WHERE FolderTypesId = pType) THEN
		SET vNodeType = pType;
	END IF;
	IF COALESCE(pExistingObjectId, 0) <= 0 THEN
		INSERT INTO WksModels (DefaultModelId, Type, Name, Description, Definition)
		VALUES (pDefaultModel, pType, pName, pDescription, pDefinition);
		SET vObjectId = LAST_INSERT_ID();
	END IF;
	INSERT INTO WksHierarchy (Name, OwnerId, ObjectId, ParentId, Type, DateCreated, DateModified)
	VALUES (pName, pUserId, vObjectId, pParentId, vNodeType, UTC_TIMESTAMP(), UTC_TIMESTAMP());
	SET pNewNodeId = LAST_INSERT_ID();
END$$

-- Workspace.SaveWSItem: the node's name and its object
CREATE PROCEDURE WS_Item_Save(IN pItemId int, IN pType int, IN pDefModelId int, IN pName varchar(255),
	IN pDescription varchar(1024), IN pDefinition longtext)
BEGIN
	IF pDefinition = '@#$&' THEN SET pDefinition = ''; END IF;
	UPDATE WksHierarchy SET Name = pName, DateModified = UTC_TIMESTAMP() WHERE Id = pItemId;
	UPDATE WksModels SET Type = pType, DefaultModelId = pDefModelId, Name = pName, Description = pDescription,
		Definition = pDefinition
	WHERE Id = (SELECT ObjectId FROM WksHierarchy WHERE Id = pItemId);
END$$

-- Workspace.DeleteWSItem: the node and the nodes under it, then their objects that no node shows any more
-- with the objects' locks and permissions
CREATE PROCEDURE WS_Item_Delete(IN pItemId int)
BEGIN
	CREATE TEMPORARY TABLE WsDeleted (Id int PRIMARY KEY, ObjectId int);
	INSERT INTO WsDeleted (Id, ObjectId)
	WITH RECURSIVE Tree AS (
		SELECT Id, ObjectId FROM WksHierarchy WHERE Id = pItemId
		UNION ALL
		SELECT h.Id, h.ObjectId FROM WksHierarchy h JOIN Tree t ON h.ParentId = t.Id)
	SELECT Id, ObjectId FROM Tree;
	DELETE FROM WksHierarchy WHERE Id IN (SELECT Id FROM WsDeleted);
	DELETE FROM WsDeleted WHERE ObjectId IS NULL OR ObjectId IN (SELECT ObjectId FROM WksHierarchy WHERE ObjectId IS NOT NULL);
	DELETE FROM LockedObjects WHERE ObjectId IN (SELECT ObjectId FROM WsDeleted);
	DELETE FROM AccessControl WHERE ObjectId IN (SELECT ObjectId FROM WsDeleted);
	DELETE FROM WksModels WHERE Id IN (SELECT ObjectId FROM WsDeleted);
	DROP TEMPORARY TABLE WsDeleted;
END$$

-- Workspace.ChangeWSItemParent
CREATE PROCEDURE WS_ChangeParent(IN pNodeId int, IN pNewParentId int)
BEGIN
	UPDATE WksHierarchy SET ParentId = pNewParentId, DateModified = UTC_TIMESTAMP() WHERE Id = pNodeId;
END$$

-- Workspace.SetWSItemName: the node's name and its object's (UpdateItemDescription finds objects by name)
CREATE PROCEDURE WS_ItemName_Set(IN pItemId int, IN pItemName varchar(255))
BEGIN
	UPDATE WksHierarchy SET Name = pItemName, DateModified = UTC_TIMESTAMP() WHERE Id = pItemId;
	UPDATE WksModels SET Name = pItemName WHERE Id = (SELECT ObjectId FROM WksHierarchy WHERE Id = pItemId);
END$$

-- Workspace.SetWSItemOwner: the node passes from its owner pOldUserId to pNewUserId
CREATE PROCEDURE WS_Owner_Set(IN pNodeId int, IN pOldUserId int, IN pNewUserId int)
BEGIN
	UPDATE WksHierarchy SET OwnerId = pNewUserId WHERE Id = pNodeId AND OwnerId = pOldUserId;
END$$

-- Workspace.SetWSObjectPermissions: the access of an organization role to an object
CREATE PROCEDURE WS_Permissions_Set(IN pObjectId int, IN pOrgRoleId int, IN pAccessType int)
BEGIN
	INSERT INTO AccessControl (ObjectId, OrgRoleId, AccessType) VALUES (pObjectId, pOrgRoleId, pAccessType)
	ON DUPLICATE KEY UPDATE AccessType = pAccessType;
END$$

-- Workspace.SetStorage: the storage of the node's object (GetStorage reads it for any user)
CREATE PROCEDURE WS_ItemStorage_Set(IN pNodeId int, IN pUserId int, IN pStorage longtext)
BEGIN
	IF pStorage = '@#$&' THEN SET pStorage = ''; END IF;
	UPDATE WksModels SET Storage = pStorage WHERE Id = (SELECT ObjectId FROM WksHierarchy WHERE Id = pNodeId);
END$$

-- Workspace.SetWSItemState: the state of the node's object for a user
CREATE PROCEDURE WS_ItemState_Set(IN pNodeId int, IN pUserId int, IN pState longtext)
BEGIN
	IF pState = '@#$&' THEN SET pState = ''; END IF;
	INSERT INTO LockedObjects (ObjectId, LockedByUserId, State)
	SELECT ObjectId, pUserId, pState FROM WksHierarchy WHERE Id = pNodeId
	ON DUPLICATE KEY UPDATE State = pState;
END$$

-- Workspace.SetWSState: the user's UI state
CREATE PROCEDURE WS_UserData_Set(IN pState longtext, IN pUserId int)
BEGIN
	INSERT INTO UserData (UserId, UserData) VALUES (pUserId, pState)
	ON DUPLICATE KEY UPDATE UserData = pState;
END$$

-- Workspace.GetWSItem: the node with its object
CREATE PROCEDURE WS_Item_Get(IN pNodeId int)
BEGIN
	SELECT h.Id, h.Name, h.OwnerId, h.ObjectId, h.ParentId, h.Type, o.Type AS ItemType, o.DefaultModelId,
		o.Description, o.Definition, o.Storage, h.DateCreated, h.DateModified
	FROM WksHierarchy h LEFT JOIN WksModels o ON o.Id = h.ObjectId
	WHERE h.Id = pNodeId;
END$$

-- Workspace.ListStandardWorkspaceHierarchy: the whole workspace tree, each node with its object
CREATE PROCEDURE WS_Standard_Hierarchy_Get()
BEGIN
	SELECT h.Id, h.Name, h.OwnerId, h.ObjectId, h.ParentId, h.Type, o.Type AS ItemType, o.DefaultModelId,
		o.Description, h.DateCreated, h.DateModified
	FROM WksHierarchy h LEFT JOIN WksModels o ON o.Id = h.ObjectId
	ORDER BY h.ParentId, h.Name;
END$$

-- Workspace.ListCustomWorkspaceHierarchy: the nodes the user owns
CREATE PROCEDURE WS_Custom_Hierarchy_Get(IN pUserId int)
BEGIN
	SELECT h.Id, h.Name, h.OwnerId, h.ObjectId, h.ParentId, h.Type, o.Type AS ItemType, o.DefaultModelId,
		o.Description, h.DateCreated, h.DateModified
	FROM WksHierarchy h LEFT JOIN WksModels o ON o.Id = h.ObjectId
	WHERE h.OwnerId = pUserId
	ORDER BY h.ParentId, h.Name;
END$$

DELIMITER ;
