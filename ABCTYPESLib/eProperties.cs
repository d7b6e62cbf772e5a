/*
 * Groups the workspace columns into one nested static class of EProperty constants per table, so
 * callers can name a column by its table, as eProperties.clsLockedObjects.STATE. Most constants
 * reuse a shared EProperty member. The rest are casts of integers. SchemaMap's column dictionary
 * is keyed on these same values to find each physical column name.
 */
namespace ABCTYPESLib
{
	/// <summary>
	/// The workspace columns by table, as EProperty values (the columns other tables share keep
	/// their EProperty value; the names are in garretra.abcm.Datatier.QG.SchemaMap).
	/// </summary>
	public static class eProperties
	{
		public static class clsWksHierarchy
		{
			public const EProperty ID = EProperty.ID;
			public const EProperty NAME = EProperty.NAME;
			public const EProperty TYPE = EProperty.TYPE;
			public const EProperty PARENT_ID = EProperty.PARENT_ID;
			/// <summary>
			/// Each cast value from here down to FOLDER_TYPES_ID is a separate key in SchemaMap's
			/// column dictionary. If two of them shared a value, that dictionary's initializer
			/// would throw.
			/// </summary>
			public const EProperty OBJECT_ID = (EProperty)89;
			public const EProperty OWNER_ID = (EProperty)90;
			public const EProperty DEFINITION = (EProperty)91;
			public const EProperty DATE_CREATED = (EProperty)92;
			public const EProperty DATE_MODIFIED = (EProperty)93;
		}

		public static class clsModels
		{
			public const EProperty ID = EProperty.ID;
			public const EProperty TYPE = EProperty.TYPE;
			/// <summary>
			/// This has the same value as TYPE, so MODEL_TYPE and TYPE both resolve to the column
			/// Type.
			/// </summary>
			public const EProperty MODEL_TYPE = EProperty.TYPE;
			public const EProperty DEFAULT_MODEL_ID = EProperty.ePropDefaultModelId;
			public const EProperty MODEL_DESCRIPTION = EProperty.DRIVERSDESCRIPTION;
			public const EProperty STORAGE = (EProperty)94;
		}

		public static class clsObjects
		{
			public const EProperty ID = EProperty.ID;
			public const EProperty NAME = EProperty.NAME;
			public const EProperty TYPE = EProperty.TYPE;
		}

		public static class clsLockedObjects
		{
			/// <summary>
			/// This reuses the workspace hierarchy's value, so it resolves to ObjectId there too.
			/// </summary>
			public const EProperty OBJECT_ID = clsWksHierarchy.OBJECT_ID;
			public const EProperty STATE = (EProperty)95;
			public const EProperty LOCKED_BY_USER_ID = (EProperty)96;
		}

		public static class clsAccessControl
		{
			public const EProperty OBJECT_ID = clsWksHierarchy.OBJECT_ID;
		}

		public static class clsUserData
		{
			/// <summary>
			/// This is the shared pUserId value, which SchemaMap maps to UserId.
			/// </summary>
			public const EProperty USER_ID = EProperty.pUserId;
			public const EProperty USER_DATA = (EProperty)97;
		}

		public static class clsWksFolderTypes
		{
			public const EProperty FOLDER_NAME = (EProperty)98;
			public const EProperty FOLDER_TYPES_ID = (EProperty)99;
		}
	}
}
