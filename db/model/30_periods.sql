-- Periods, scenarios and their levels: shared tables of the model database, kept by the MT_* procedures
-- (cPeriodUpdate, cPeriodLevelUpdate, cScenarioUpdate, cScenarioLevelUpdate). Parameters are bound by
-- position, in the order the callers pass them.
DELIMITER $$

CREATE PROCEDURE MT_Period_Add(IN PeriodName VARCHAR(255), IN PeriodRefnum VARCHAR(255), IN ParentPeriodId INT,
	IN PeriodLevel INT, IN PeriodStartDate DATETIME, IN PeriodEndDate DATETIME, IN PeriodDescription VARCHAR(255),
	OUT PeriodId INT)
BEGIN
	INSERT INTO Period (Name, Refnum, ParentId, LevelId, BeginDate, EndDate, Description)
	VALUES (PeriodName, PeriodRefnum, ParentPeriodId, PeriodLevel, PeriodStartDate, PeriodEndDate, PeriodDescription);
	SET PeriodId = LAST_INSERT_ID();
END$$

CREATE PROCEDURE MT_Period_Update(IN PeriodId INT, IN PeriodName VARCHAR(255), IN PeriodRefnum VARCHAR(255),
	IN PeriodLevel INT, IN PeriodStartDate DATETIME, IN PeriodEndDate DATETIME, IN Description VARCHAR(255))
BEGIN
	UPDATE Period SET Name = PeriodName, Refnum = PeriodRefnum, LevelId = PeriodLevel, BeginDate = PeriodStartDate,
		EndDate = PeriodEndDate, Description = Description
	WHERE Id = PeriodId;
END$$

CREATE PROCEDURE MT_Period_Delete(IN PeriodId INT)
BEGIN
	DELETE FROM Period WHERE Id = PeriodId;
END$$

CREATE PROCEDURE MT_PeriodLevel_Add(IN PeriodLevel INT, IN PeriodLevelName VARCHAR(255))
BEGIN
	INSERT INTO PeriodLevel (LevelId, Name) VALUES (PeriodLevel, PeriodLevelName);
END$$

CREATE PROCEDURE MT_PeriodLevel_Update(IN LevelId INT, IN LevelName VARCHAR(255))
BEGIN
	UPDATE PeriodLevel SET Name = LevelName WHERE PeriodLevel.LevelId = LevelId;
END$$

CREATE PROCEDURE MT_PeriodLevel_Delete(IN PeriodLevel INT)
BEGIN
	DELETE FROM PeriodLevel WHERE LevelId = PeriodLevel;
END$$

CREATE PROCEDURE MT_Scenario_Add(IN ScenarioName VARCHAR(255), IN ScenarioRefnum VARCHAR(255), IN ScenarioLevel INT,
	IN ParentScenarioId INT, IN ScenarioDescription VARCHAR(255), OUT ScenarioId INT)
BEGIN
	INSERT INTO Scenario (Name, Refnum, LevelId, ParentId, Description)
	VALUES (ScenarioName, ScenarioRefnum, ScenarioLevel, ParentScenarioId, ScenarioDescription);
	SET ScenarioId = LAST_INSERT_ID();
END$$

CREATE PROCEDURE MT_Scenario_Update(IN ScenarioId INT, IN ScenarioName VARCHAR(255), IN ScenarioRefnum VARCHAR(255),
	IN ScenarioLevel INT, IN Description VARCHAR(255))
BEGIN
	UPDATE Scenario SET Name = ScenarioName, Refnum = ScenarioRefnum, LevelId = ScenarioLevel,
		Description = Description
	WHERE Id = ScenarioId;
END$$

CREATE PROCEDURE MT_Scenario_Delete(IN ScenarioId INT)
BEGIN
	DELETE FROM Scenario WHERE Id = ScenarioId;
END$$

CREATE PROCEDURE MT_ScenarioLevel_Add(IN ScenarioLevel INT, IN ScenarioLevelName VARCHAR(255))
BEGIN
	INSERT INTO ScenarioLevel (LevelId, Name) VALUES (ScenarioLevel, ScenarioLevelName);
END$$

CREATE PROCEDURE MT_ScenarioLevel_Update(IN LevelId INT, IN LevelName VARCHAR(255))
BEGIN
	UPDATE ScenarioLevel SET Name = LevelName WHERE ScenarioLevel.LevelId = LevelId;
END$$

CREATE PROCEDURE MT_ScenarioLevel_Delete(IN ScenarioLevel INT)
BEGIN
	DELETE FROM ScenarioLevel WHERE LevelId = ScenarioLevel;
END$$

DELIMITER ;
