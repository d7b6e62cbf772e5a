-- Models, data source, logs: model database procedures of cDDLQueries, cDataSource and cLogInfo.
DELIMITER $$

-- cDDLQueries.DropDDLs (cModels.DeleteModel / ResetModel): drops the model's M<id>_ views, tables,
-- procedures and functions one at a time; MariaDB runs each DROP through PREPARE in a procedure.
CREATE PROCEDURE MT_Model_Delete(IN pModelId INT)
BEGIN
	DECLARE vPrefix VARCHAR(20) DEFAULT CONCAT('M', pModelId, '\_%');
	DECLARE vDrop VARCHAR(300);
	SET @btdb_fk = @@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS = 0;
	dropping: LOOP
		SET vDrop = (SELECT CONCAT('DROP ', IF(TABLE_TYPE = 'VIEW', 'VIEW ', 'TABLE '), TABLE_NAME)
			FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE vPrefix LIMIT 1);
		IF vDrop IS NULL THEN
			SET vDrop = (SELECT CONCAT('DROP ', ROUTINE_TYPE, ' ', ROUTINE_NAME)
				FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME LIKE vPrefix LIMIT 1);
		END IF;
		IF vDrop IS NULL THEN
			LEAVE dropping;
		END IF;
		SET @btdb_drop = vDrop;
		PREPARE stmt FROM @btdb_drop;
		EXECUTE stmt;
		DEALLOCATE PREPARE stmt;
	END LOOP;
	SET FOREIGN_KEY_CHECKS = @btdb_fk;
END$$

-- cDataSource.GetDefaultModelDatabaseVersion
CREATE PROCEDURE SM_CurrentVersion_Get()
BEGIN
	SELECT Version, InstallDate FROM DbVersion ORDER BY InstallDate DESC LIMIT 1;
END$$

-- cLogInfo.WriteModelLog
CREATE PROCEDURE MT_MODELLOG_ITEM_ADD(IN pUserName VARCHAR(255), IN pEntryType INT, IN pModelId INT,
	IN pOperationId VARCHAR(255), IN pOperationType INT, IN pLogText TEXT)
BEGIN
	INSERT INTO ModelLog (UserName, EntryType, ModelId, OperationId, OperationType, LogText)
		VALUES (pUserName, pEntryType, pModelId, pOperationId, pOperationType, pLogText);
END$$

-- cLogInfo.DeleteModelLogByOperationId
CREATE PROCEDURE MT_ModelLog_Item_Delete(IN pOperationId VARCHAR(255))
BEGIN
	DELETE FROM ModelLog WHERE OperationId = pOperationId;
END$$

DELIMITER ;
