-- The model's period-scenario pairs (cPeriodScenarioUpdate): rows of the shared PeriodScenario table.
CREATE PROCEDURE M{id}_PeriodScenario_Add(IN ModelId INT, IN PeriodId INT, IN ScenarioId INT, IN DataStatus INT,
	IN ViewerAccess INT, IN CalcStatus INT, IN LockStatus INT, IN Note VARCHAR(4000))
BEGIN
	INSERT INTO PeriodScenario (ModelId, PeriodId, ScenarioId, DataStatus, ViewerAccess, CalcStatus, LockStatus, Note)
	VALUES (ModelId, PeriodId, ScenarioId, DataStatus, ViewerAccess, CalcStatus, LockStatus, Note);
END
GO
CREATE PROCEDURE M{id}_PeriodScenario_Delete(IN pModelId INT, IN pPeriodId INT, IN pScenarioId INT)
BEGIN
	DELETE FROM PeriodScenario WHERE ModelId = pModelId AND PeriodId = pPeriodId AND ScenarioId = pScenarioId;
END
GO
