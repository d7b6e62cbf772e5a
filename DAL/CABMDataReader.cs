using System.Data;

namespace garretra.abcm.Datatier.DAL
{
	/// <summary>
	/// A forward reader in the manner of IDataReader: Read() moves to the next row.
	/// </summary>
	public interface _CABMDataReader
	{
		bool HasRows { get; }
		bool Read();
		object GetValue(int index);
		object GetCollectByIndex(int index);
		object GetCollectByName(string fieldName);
		void Close();
		void Terminate();
	}

	internal class CABMDataReader : _CABMDataReader
	{
		private readonly DataTable table;
		private int position = -1;

		internal CABMDataReader(DataTable table)
		{
			this.table = table;
		}

		public bool HasRows
		{
			get { return table.Rows.Count > 0; }
		}

		public bool Read()
		{
			if (position < table.Rows.Count)
				position++;
			return position < table.Rows.Count;
		}

		public object GetValue(int index)
		{
			return table.Rows[position][index];
		}

		public object GetCollectByIndex(int index)
		{
			return GetValue(index);
		}

		/// <summary>The value of the named column of the current row; the name is matched ignoring case.</summary>
		public object GetCollectByName(string fieldName)
		{
			return table.Rows[position][fieldName];
		}

		public void Close()
		{
		}

		public void Terminate()
		{
		}
	}
}
