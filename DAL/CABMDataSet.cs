using System;
using System.Data;

namespace garretra.abcm.Datatier.DAL
{
	/// <summary>
	/// A record set in the manner of an ADO Recordset over rows read in full: the cursor starts on the first row,
	/// Read() tells whether a current row exists without moving, MoveNext() moves. NULL comes back as DBNull.Value.
	/// </summary>
	public interface _CABMDataSet
	{
		int RecordCount { get; }
		bool adoEOF { get; }
		bool HasRows { get; }
		int fieldCount { get; }
		DataSet Dataset { get; }
		string GetName(int index);
		object GetValue(int index);
		object GetCollect(int index);
		object GetCollect(string fieldName);
		bool IsDBNull(int index);
		object GetRows();
		void MoveFirst();
		void MoveNext();
		bool Read();
		void Terminate();
	}

	/// <summary>
	/// The record set over the first table of a DataSet; created empty it is the set with no rows.
	/// </summary>
	public class CABMDataSet : _CABMDataSet
	{
		private readonly DataSet dataSet;
		private readonly DataTable table;
		private int position;

		public CABMDataSet() : this(new DataSet())
		{
		}

		internal CABMDataSet(DataSet dataSet)
		{
			this.dataSet = dataSet;
			if (dataSet.Tables.Count == 0)
				dataSet.Tables.Add();
			table = dataSet.Tables[0];
		}

		public int RecordCount
		{
			get { return table.Rows.Count; }
		}

		public bool adoEOF
		{
			get { return position >= table.Rows.Count; }
		}

		public bool HasRows
		{
			get { return table.Rows.Count > 0; }
		}

		public int fieldCount
		{
			get { return table.Columns.Count; }
		}

		public DataSet Dataset
		{
			get { return dataSet; }
		}

		public string GetName(int index)
		{
			return table.Columns[index].ColumnName;
		}

		public object GetValue(int index)
		{
			return table.Rows[position][index];
		}

		public object GetCollect(int index)
		{
			return GetValue(index);
		}

		/// <summary>The value of the named column of the current row; the name is matched ignoring case.</summary>
		public object GetCollect(string fieldName)
		{
			return table.Rows[position][fieldName];
		}

		public bool IsDBNull(int index)
		{
			return GetValue(index) == DBNull.Value;
		}

		/// <summary>All rows as a two-dimensional array [field, row], as ADO's GetRows.</summary>
		public object GetRows()
		{
			object[,] rows = new object[table.Columns.Count, table.Rows.Count];
			for (int row = 0; row < table.Rows.Count; row++)
				for (int field = 0; field < table.Columns.Count; field++)
					rows[field, row] = table.Rows[row][field];
			return rows;
		}

		public void MoveFirst()
		{
			position = 0;
		}

		public void MoveNext()
		{
			if (position < table.Rows.Count)
				position++;
		}

		/// <summary>True while a current row exists; does not move (MoveNext does).</summary>
		public bool Read()
		{
			return !adoEOF;
		}

		public void Terminate()
		{
		}
	}
}
