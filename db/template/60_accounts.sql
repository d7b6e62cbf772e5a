-- Per-model objects of the accounts area: accounts/centers, cost elements and assignments.
-- Run by QueryExecutor.CreateModelInModelDatabase with {id} replaced by the model id.
-- Parameters bind by position, in the order cAccountCenterUpdate and cCostElementUpdate pass them.

-- An account in a period/scenario. pDims is the list "Dim<n> = <member>, ..." of its dimension members
-- (cAccountCenterUpdate.AddAccount), empty when it has none.
CREATE PROCEDURE M{id}_Account_Add(IN pItemId INT, IN pItemType INT, IN pModuleId INT, IN pPeriodId INT, IN pScenarioId INT,
	IN pRefnum VARCHAR(255), IN pName VARCHAR(255), IN pDims VARCHAR(4000))
BEGIN
	INSERT INTO M{id}_AccountCenter (Id, Type, ModuleId, PeriodId, ScenarioId, Refnum, Name)
		VALUES (pItemId, pItemType, pModuleId, pPeriodId, pScenarioId, pRefnum, pName);
	IF pDims <> '' THEN
		SET @accountSql = CONCAT('UPDATE M{id}_AccountCenter SET ', pDims, ' WHERE Id = ', pItemId,
			' AND PeriodId = ', pPeriodId, ' AND ScenarioId = ', pScenarioId);
		PREPARE accountStmt FROM @accountSql;
		EXECUTE accountStmt;
		DEALLOCATE PREPARE accountStmt;
	END IF;
END
GO

-- An account in one period/scenario; its places in the dimension views go with its last period/scenario.
CREATE PROCEDURE M{id}_Account_DeleteByPS(IN pItemId INT, IN pPeriodId INT, IN pScenarioId INT)
BEGIN
	DELETE FROM M{id}_AccountCenter WHERE Id = pItemId AND PeriodId = pPeriodId AND ScenarioId = pScenarioId;
	IF NOT EXISTS (SELECT 1 FROM M{id}_AccountCenter WHERE Id = pItemId) THEN
		DELETE FROM M{id}_DimViewHierarchy WHERE ItemId = pItemId;
	END IF;
END
GO

-- Assignments: flows from a source to a destination with their quantities and weights
-- (Type 22 account to account, 23 internal bill, 24 external bill from an external unit).
CREATE PROCEDURE M{id}_Assignment_Add(IN pItemId INT, IN pPeriodId INT, IN pScenarioId INT, IN pSrcAcctId INT, IN pDestAcctId INT,
	IN pFixedQty DOUBLE, IN pVariableQty DOUBLE, IN pFixedWeight DOUBLE, IN pVariableWeight DOUBLE)
BEGIN
	INSERT INTO M{id}_CostElement (Id, PeriodId, ScenarioId, Type, SourceId, DestinationId, FixedQuantity, VariableQuantity, FixedWeight, VariableWeight)
		VALUES (pItemId, pPeriodId, pScenarioId, 22, pSrcAcctId, pDestAcctId, pFixedQty, pVariableQty, pFixedWeight, pVariableWeight);
END
GO

CREATE PROCEDURE M{id}_InternalBill_Add(IN pItemId INT, IN pPeriodId INT, IN pScenarioId INT, IN pSrcAcctId INT, IN pDestAcctId INT,
	IN pFixedQty DOUBLE, IN pVariableQty DOUBLE, IN pFixedWeight DOUBLE, IN pVariableWeight DOUBLE)
BEGIN
	INSERT INTO M{id}_CostElement (Id, PeriodId, ScenarioId, Type, SourceId, DestinationId, FixedQuantity, VariableQuantity, FixedWeight, VariableWeight)
		VALUES (pItemId, pPeriodId, pScenarioId, 23, pSrcAcctId, pDestAcctId, pFixedQty, pVariableQty, pFixedWeight, pVariableWeight);
END
GO

CREATE PROCEDURE M{id}_ExternalBill_Add(IN pItemId INT, IN pPeriodId INT, IN pScenarioId INT, IN pExternalUnitId INT, IN pDestAcctId INT,
	IN pFixedQty DOUBLE, IN pVariableQty DOUBLE, IN pFixedWeight DOUBLE, IN pVariableWeight DOUBLE)
BEGIN
	INSERT INTO M{id}_CostElement (Id, PeriodId, ScenarioId, Type, SourceId, DestinationId, FixedQuantity, VariableQuantity, FixedWeight, VariableWeight)
		VALUES (pItemId, pPeriodId, pScenarioId, 24, pExternalUnitId, pDestAcctId, pFixedQty, pVariableQty, pFixedWeight, pVariableWeight);
END
GO
