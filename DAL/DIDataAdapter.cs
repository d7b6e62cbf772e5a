using System.Data;

namespace garretra.abcm.Datatier.DAL
{
	/// <summary>
	/// What RunSQLReturnDS_RW remembers of its query for CommitDSChangesToDB: the base table and column of each field.
	/// </summary>
	public class DIDataAdapter
	{
		internal DataTable Schema;
	}
}
