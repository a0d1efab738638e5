using System.Data;

namespace Lib.Model
{
	public class TabField
	{
		public TabField(string name, DbType dataType) : this(name, dataType, false, false, true)
		{
		}

		public TabField(string name, DbType dataType, bool primaryKey, bool autoField, bool updateable = true)
		{
			Name = name;
			PrimaryKey = primaryKey;
			AutoField = autoField;
			DataType = dataType;
			// A primary key is never updatable, whatever updateable says; on bools, & gives the
			// same result as &&.
			Updateable = !primaryKey & updateable;
		}

		public string Name { get; private set; }

		public bool PrimaryKey { get; private set; }

		public bool AutoField { get; private set; }

		public DbType DataType { get; private set; }

		public bool Updateable { get; private set; }
	}
}
