/*
 * Three numbered choices for updating TDQB, TDQC, or both together.
 */
using System.Data.SqlClient;
using System.Data.OleDb;
using garretra.abcm.Datatier.DAL;
namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	internal enum eUpdateTDQBTDQC
	{
		eUpdateBoth = 0,
		eUpdateTDQB = 1,
		eUpdateTDQC = 2
	}
}
