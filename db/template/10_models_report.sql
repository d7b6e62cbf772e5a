-- Report tables (cModels.GenerateReportTables): dropped and made again from the model's data.
DROP TABLE IF EXISTS M{id}_RptCost
GO
-- the primary cost of each item per period/scenario
CREATE TABLE M{id}_RptCost AS
	SELECT Id, PeriodId, ScenarioId, ModuleId, Type, Name, Refnum,
		COALESCE(CostPrimaryEntered, 0) + COALESCE(CostPrimaryAssigned, 0) + COALESCE(CostPrimaryBOC, 0) AS TotalCost
	FROM M{id}_AccountCenter
GO
