-- Per-model objects of the attributes area (cAttributeUpdate, cAttribute). Run by
-- QueryExecutor.CreateModelInModelDatabase with {id} replaced by the model id; parameters bind by
-- position, in the order cAttributeUpdate passes them.

-- An attribute (tag, bool, formula, numeric or text) with its values and periodic rows.
CREATE PROCEDURE M{id}_Attribute_Delete(IN pAttributeId INT)
BEGIN
	DELETE FROM M{id}_AttributeAssociation WHERE AttributeId = pAttributeId;
	DELETE FROM M{id}_NumericAttribute WHERE Id = pAttributeId;
	DELETE FROM M{id}_Attribute WHERE Id = pAttributeId;
END
GO

-- An attribute center with everything below it, their values and periodic rows.
CREATE PROCEDURE M{id}_AttrCenter_Delete(IN pItemId INT)
BEGIN
	CREATE OR REPLACE TEMPORARY TABLE M{id}_AttrCenterBelow AS
		WITH RECURSIVE Below (Id) AS (
			SELECT Id FROM M{id}_Attribute WHERE Id = pItemId
			UNION
			SELECT a.Id FROM M{id}_Attribute a JOIN Below b ON a.ParentId = b.Id)
		SELECT Id FROM Below;
	DELETE FROM M{id}_AttributeAssociation WHERE AttributeId IN (SELECT Id FROM M{id}_AttrCenterBelow);
	DELETE FROM M{id}_NumericAttribute WHERE Id IN (SELECT Id FROM M{id}_AttrCenterBelow);
	DELETE FROM M{id}_Attribute WHERE Id IN (SELECT Id FROM M{id}_AttrCenterBelow);
	DROP TEMPORARY TABLE M{id}_AttrCenterBelow;
END
GO

-- Gives an item (pModelItemId) the member pAttributeId of a dimension attribute in its column pDimension
-- (Dim<n>, added by M{id}_Dimension_Add) of M{id}_DimMemberAttributes. A new row is of kind 2 (AttributeId:
-- abcDimTypes.DimTypeType); cAttribute.GetAllItemsForDimAttribute reads the kinds 1 (time) and 2.
CREATE PROCEDURE M{id}_DimMemAttrAsoci_Add(IN pDimension VARCHAR(64), IN pPeriodId INT, IN pScenarioId INT,
	IN pAttributeId INT, IN pModelItemId INT)
BEGIN
	SET @attrSql = CONCAT('INSERT INTO M{id}_DimMemberAttributes (Id, PeriodId, ScenarioId, ', pDimension,
		', AttributeId) VALUES (?, ?, ?, ?, 2) ON DUPLICATE KEY UPDATE ', pDimension, ' = ?');
	PREPARE attrStmt FROM @attrSql;
	EXECUTE attrStmt USING pModelItemId, pPeriodId, pScenarioId, pAttributeId, pAttributeId;
	DEALLOCATE PREPARE attrStmt;
END
GO
