namespace LanveTec.ENFramework
{
	/// <summary>
	/// Information about the database management system that holds the central database.
	/// </summary>
	public class DbmsInfo
	{
		private DbmsType mDbmsType;

		/// <summary>
		/// Creates the information about a kind of database management system
		/// </summary>
		/// <param name="dbmsType">The kind of database management system</param>
		public DbmsInfo(DbmsType dbmsType)
		{
			mDbmsType = dbmsType;
		}

		/// <summary>
		/// Gets the kind of database management system
		/// </summary>
		public DbmsType DbmsType
		{
			get { return mDbmsType; }
		}
	}
}
