-- Per-model procedures of the dimensions area: dimensions, their levels and members.
-- Run by QueryExecutor.CreateModelInModelDatabase with {id} replaced by the model id.
-- Parameters bind by position, in the order cDimensionUpdate, cDimLevelUpdate and cDimMemberUpdate pass them.

-- A dimension, and its Dim<id> coordinate column on the tables that carry one (items, dimension attribute values).
CREATE PROCEDURE M{id}_Dimension_Add(IN pId INT, IN pName VARCHAR(255), IN pRefNum VARCHAR(255), IN pIcon INT,
	IN pDescription VARCHAR(2000))
BEGIN
	INSERT INTO M{id}_Dimension (Id, Name, RefNum, Icon, Description) VALUES (pId, pName, pRefNum, pIcon, pDescription);
	SET @dimSql = CONCAT('ALTER TABLE M{id}_AccountCenter ADD COLUMN IF NOT EXISTS Dim', pId, ' INT NULL');
	PREPARE dimStmt FROM @dimSql;
	EXECUTE dimStmt;
	SET @dimSql = CONCAT('ALTER TABLE M{id}_DimMemberAttributes ADD COLUMN IF NOT EXISTS Dim', pId, ' INT NULL');
	PREPARE dimStmt FROM @dimSql;
	EXECUTE dimStmt;
	DEALLOCATE PREPARE dimStmt;
END
GO

-- A dimension with its levels, members and places in dimension views, and its Dim<id> column.
CREATE PROCEDURE M{id}_Dimension_DeleteById(IN pDimId INT)
BEGIN
	DELETE FROM M{id}_DimensionView WHERE DimensionId = pDimId;
	DELETE FROM M{id}_DimMember WHERE DimensionId = pDimId;
	DELETE FROM M{id}_DimLevel WHERE DimensionId = pDimId;
	DELETE FROM M{id}_Dimension WHERE Id = pDimId;
	SET @dimSql = CONCAT('ALTER TABLE M{id}_AccountCenter DROP COLUMN IF EXISTS Dim', pDimId);
	PREPARE dimStmt FROM @dimSql;
	EXECUTE dimStmt;
	SET @dimSql = CONCAT('ALTER TABLE M{id}_DimMemberAttributes DROP COLUMN IF EXISTS Dim', pDimId);
	PREPARE dimStmt FROM @dimSql;
	EXECUTE dimStmt;
	DEALLOCATE PREPARE dimStmt;
END
GO

-- A level below the dimension's last one (alterDimMember: the members keep their level column; nothing to alter here).
CREATE PROCEDURE M{id}_DimLevel_Add(IN pDimId INT, IN pName VARCHAR(255), IN pAlterDimMember INT)
BEGIN
	INSERT INTO M{id}_DimLevel (DimensionId, LevelId, Name)
		SELECT pDimId, COALESCE(MAX(LevelId), 0) + 1, pName FROM M{id}_DimLevel WHERE DimensionId = pDimId;
END
GO

CREATE PROCEDURE M{id}_DimLevel_Delete(IN pDimId INT, IN pLevel INT)
BEGIN
	DELETE FROM M{id}_DimLevel WHERE DimensionId = pDimId AND LevelId = pLevel;
END
GO

CREATE PROCEDURE M{id}_DimLevel_Update(IN pDimId INT, IN pLevel INT, IN pName VARCHAR(255))
BEGIN
	UPDATE M{id}_DimLevel SET Name = pName WHERE DimensionId = pDimId AND LevelId = pLevel;
END
GO

CREATE PROCEDURE M{id}_DimMember_Add(IN pMemberId INT, IN pDimId INT, IN pRefnum VARCHAR(255), IN pParentId INT,
	IN pName VARCHAR(255), IN pLevel INT)
BEGIN
	INSERT INTO M{id}_DimMember (Id, DimensionId, Refnum, ParentId, Name, LevelId)
		VALUES (pMemberId, pDimId, pRefnum, pParentId, pName, pLevel);
END
GO

-- A member with all the members below it.
CREATE PROCEDURE M{id}_DimMember_DeleteById(IN pDimMemberId INT, IN pDimId INT)
BEGIN
	DELETE FROM M{id}_DimMember WHERE DimensionId = pDimId AND Id IN (
		WITH RECURSIVE Below (Id) AS (
			SELECT Id FROM M{id}_DimMember WHERE Id = pDimMemberId
			UNION ALL
			SELECT m.Id FROM M{id}_DimMember m JOIN Below b ON m.ParentId = b.Id)
		SELECT Id FROM Below);
END
GO

CREATE PROCEDURE M{id}_DimMember_UpdateNameRefnum(IN pId INT, IN pName VARCHAR(255), IN pRefnum VARCHAR(255))
BEGIN
	UPDATE M{id}_DimMember SET Name = pName, Refnum = pRefnum WHERE Id = pId;
END
GO
