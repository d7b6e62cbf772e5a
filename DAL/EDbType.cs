namespace garretra.abcm.Datatier.DAL
{
	/// <summary>
	/// The database kinds the data tier knows. cDataSource.GetDbName maps 1 to "Oracle" and 2 to "SQLServer";
	/// the other spellings are the ones the components use.
	/// </summary>
	public enum EDbType
	{
		Oracle = 1,
		ORACLE = Oracle,
		ABC_DB_TYPE_ORACLE = Oracle,
		MsSql = 2,
		ABC_DB_TYPE_SQLSERVER = MsSql,
		Access = 3,
		ACCESS = Access
	}
}
