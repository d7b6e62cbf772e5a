using System.Data;

namespace garretra.abcm.Datatier.DAL
{
	/// <summary>
	/// A value for one placeholder of a statement or one parameter of a stored procedure.
	/// Parameters bind by position, in the order they are given; the name is only a label.
	/// </summary>
	public class DBParameter
	{
		public string name;
		public object value;
		internal DbType type;
		internal int size;
		internal ParameterDirection direction = ParameterDirection.Input;

		public DBParameter(string name, DbType type, object value)
		{
			this.name = name;
			this.type = type;
			this.value = value;
		}

		public DBParameter(string name, DbType type, int size, object value) : this(name, type, value)
		{
			this.size = size;
		}

		public DBParameter(string name, DbType type, object value, ParameterDirection direction) : this(name, type, value)
		{
			this.direction = direction;
		}

		internal bool IsOutput
		{
			get { return direction != ParameterDirection.Input; }
		}
	}
}
