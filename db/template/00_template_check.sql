-- The per-model template: QueryExecutor.CreateModelInModelDatabase(modelId) runs the files db/template/*.sql
-- (embedded in the assembly) on the model database in file-name order. {id} becomes the model id; a line
-- holding only GO ends a statement; statements go from the client one by one, so CREATE PROCEDURE needs no
-- DELIMITER. Files whose name ends in _report.sql hold the report tables (GenerateReportTables reruns them).
-- This file only records that the template ran for the model; the NN_<area>.sql files hold the model's objects.
CREATE TABLE M{id}_TemplateCheck (ModelId INT NOT NULL PRIMARY KEY)
GO
INSERT INTO M{id}_TemplateCheck (ModelId) VALUES ({id})
GO
CREATE PROCEDURE M{id}_TemplateCheck_Get()
BEGIN
	SELECT ModelId FROM M{id}_TemplateCheck;
END
GO
