-- Models, data source: admin database procedures of cModels and cDataSource, and the
-- default model database. db/start.sh sets @btdb_model_db to the model database's name.
DELIMITER $$

-- cModels.AddModel / AddModelInAdmin: catalogues a model and returns its new id
CREATE PROCEDURE AD_Model_Add(IN pModelName VARCHAR(255), IN pModelType INT, IN pModelDesc VARCHAR(1024),
	IN pDatabaseId INT, OUT pModelId INT)
BEGIN
	INSERT INTO Model (Guid, Name, Description, DatabaseId, Type)
		VALUES (CONCAT('{', UPPER(UUID()), '}'), pModelName, pModelDesc, pDatabaseId, pModelType);
	SET pModelId = LAST_INSERT_ID();
END$$

-- cModels.DeleteModel / DeleteModelInAdmin
CREATE PROCEDURE AD_Model_Delete(IN pModelId INT)
BEGIN
	DELETE FROM Model WHERE Id = pModelId;
END$$

-- cDataSource.GetModelDatabaseInfo: the database that holds the model
CREATE PROCEDURE AD_Model_DatabaseInfo_Get(IN pModelId INT)
BEGIN
	SELECT d.Id, d.Name FROM Model m INNER JOIN ModelDatabase d ON d.Id = m.DatabaseId WHERE m.Id = pModelId;
END$$

-- cDataSource.GetAdminDatabaseVersion
CREATE PROCEDURE SM_CurrentVersion_Get()
BEGIN
	SELECT Version, InstallDate FROM DbVersion ORDER BY InstallDate DESC LIMIT 1;
END$$

DELIMITER ;

-- the model database, the default one (cDataSource.GetDefaultModelDatabase / GetDefaultModelDbName)
INSERT INTO ModelDatabase (Id, Name) VALUES (1, COALESCE(@btdb_model_db, 'abcm_model'));
INSERT INTO MODEL_PROPERTY (Name, IntValue, IsDefault) VALUES (COALESCE(@btdb_model_db, 'abcm_model'), 1, 1);
