-- The columns behind the property ids (ABCTYPESLib.EProperty) that account and cost element updates set
-- (cPropertyDefinition.GetPropertyColumnNameAndType). DataType: 1 numeric, 2 string (EPropertyDataType).
INSERT INTO PropertyColumnMap (Id, ColumnName, DataType) VALUES
	(2, 'Name', 2),
	(5, 'Refnum', 2),
	(10, 'DriverId', 1),
	(33, 'AllocatedCost', 1),
	(35, 'FixedCost', 1),
	(36, 'VariableCost', 1),
	(37, 'FixedQuantity', 1),
	(38, 'VariableQuantity', 1),
	(39, 'FixedWeight', 1),
	(40, 'VariableWeight', 1),
	(44, 'UserOutputQuantity', 1);
