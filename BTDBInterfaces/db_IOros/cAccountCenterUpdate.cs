/*
 * Adds, updates, looks up and deletes account items, which are rows keyed by item, module, period
 * and scenario that carry one Dim<n> member column per dimension. AddAccount inserts through a
 * stored procedure and then calls AddParents, which uses GetParentInfo to work out the level above
 * in each dimension view and calls AddAccount again for any parent missing in this period and
 * scenario, so the two recurse up the hierarchy. The lookups build SELECTs on the shared
 * m_queryGen, and GetDimMemberWhereClause turns parallel dimension/member arrays into conditions
 * using the dimension list that GetDimIds caches. DeleteAccount removes children before their
 * parent, and public methods vote on the COM+ transaction through ContextUtil.
 */
namespace garretra.abcm.Datatier.BTDBInterfaces.db_IOros
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Data;
	using System.EnterpriseServices;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using ABCTYPESLib;
	using garretra.abcm.Datatier.DAL.Common;
	using garretra.abcm.Datatier.QG;
	using garretra.abcm.Datatier.DAL;
	using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros;
	using garretra.abcm.Datatier.BTDBInterfaces.Helpers;
	using garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.bus_TakeANumber;
	using garretra.abcm.Datatier.BTDBInterfaces.bus_TakeANumber;
	
	/// <summary> db_ioros </summary>
	[Transaction(TransactionOption.Supported)]
	[JustInTimeActivation]
	[ComponentAccessControl]
	[MustRunInClientContext(false)]
	[EventTrackingEnabled]
	[Synchronization(SynchronizationOption.Required)]
	[Description("Account Center Update")]
	[ProgId("garretra.abcm.Datatier.AccountCenterUpdate")]
	[Guid("87F5B872-82EC-43e1-895A-C3A0EF5429D3")]
	[ClassInterface(ClassInterfaceType.None)]
	public class cAccountCenterUpdate: ServicedComponent, garretra.abcm.Datatier.BusTierInteractions.BTInterfaces.db_IOros.IAccountCostCenterUpdate
	{
		/// <summary>
		/// Module name passed to Global.CtxRaiseError, together with the method name, by every
		/// catch in this class.
		/// </summary>
		private const string modName = "garretra.abcm.Datatier.DBLayer.BusTierInteractions.Components.db_ioros.AccountCenterUpdate";
		/// <summary>
		/// Member id meaning no member for a dimension. AddAccount sends it as DBNull or leaves it
		/// out of the MsSql list, and the lookups turn it into an EqualOrNull test instead of an
		/// equality.
		/// </summary>
		private const int DIM_MEMBER_NULL = - 1;
		private const int DIM_MEMBER_NONE = 1;
		/// <summary>
		/// UpdateAccount2 compares the recorded driver id with this value, and only a different id
		/// triggers the driver-change helper.
		/// </summary>
		private const int InvalidValue = - 2;
		/// <summary>
		/// Shared query builder. Each query method starts a statement on it with FormSelectStmt or
		/// FormUpdateStmt and generates the SQL within the same call, while GetDimIds, which runs
		/// in the middle of such a build, uses a builder of its own.
		/// </summary>
		private garretra.abcm.Datatier.QG.QueryGen m_queryGen = null;
		/// <summary>
		/// Executor for SQL and stored procedures. Its DBType decides how AddAccount passes
		/// dimension members and whether RunQuery rewrites the SQL.
		/// </summary>
		private QueryExecutor qE = null;
		/// <summary>
		/// Dimension-id dataset from GetDimIds, keyed by model id. Each miss replaces the whole
		/// table, so it holds at most one model's result at a time.
		/// </summary>
		private Hashtable m_cModelDimensions = null;
		
		/// <summary>
		/// A pooled instance keeps these fields, including the dimension cache, between
		/// activations, because the activation hooks below do nothing.
		/// </summary>
		public cAccountCenterUpdate()
		{
			m_queryGen = new QueryGen();
			qE = QueryExecutor.Instance;
		}
		
		#region Public Methods
		/// <summary>
		/// Inserts one item through the model's Account_Add procedure, then calls AddParents so
		/// that each dimension view gets a hierarchy entry and a parent item where one is missing.
		/// DimIdArray and DimMemberIdArray are parallel arrays, and their members must be boxed
		/// Int32 values because the code unboxes them with (int).
		/// </summary>
		public void AddAccount(int lModelId, int lItemId, string ItemName, string ItemReference, int PeriodId, int ScenarioId, int ModuleId, object DimIdArray, object DimMemberIdArray, int ItemType)
		{
			try
			{
				string sRefnum = null;
				string sName = null;
				string sRefnum2 = null;
				string sName2 = null;
				int i;
				bool NoDriver;
				// Family and sub-family items put the reference and name into sRefnum and sName,
				// which also go to AddParents. Other types use sRefnum2 and sName2 and pass null
				// to AddParents. Either way the reference and name must not be null, since their
				// lengths size the parameters.
				if (ItemType != (int) EItemType.FAMILYTYPE && ItemType != (int) EItemType.SUBFAMILYTYPE)
				{
					sRefnum2 = ItemReference;
					sName2 = ItemName;
				}
				else
				{
					sRefnum = ItemReference;
					sName = ItemName;
				}
				string SP_A_Account_Add = Global.FormSPName(lModelId, "Account_Add");
				
				// Parameter order matters. itemType must stay at index 1, because the no-driver
				// step below replaces that entry in place.
				ArrayList arrParams = new ArrayList();
				DBParameter dbParams = new DBParameter("itemId", DbType.Int32, lItemId);
				arrParams.Add(dbParams);
				dbParams = new DBParameter("itemType", DbType.Int32, ItemType);
				arrParams.Add(dbParams);
				dbParams = new DBParameter("moduleId", DbType.Int32, ModuleId);
				arrParams.Add(dbParams);
				dbParams = new DBParameter("periodId", DbType.Int32, PeriodId);
				arrParams.Add(dbParams);
				dbParams = new DBParameter("scenarioId", DbType.Int32, ScenarioId);
				arrParams.Add(dbParams);
				
				if (sRefnum2 != null)
				{
					dbParams = new DBParameter("refnum", DbType.String, sRefnum2.Length, sRefnum2);
					arrParams.Add(dbParams);
				}
				else
				{
					dbParams = new DBParameter("refnum", DbType.String, sRefnum.Length, sRefnum);
					arrParams.Add(dbParams);
				}
				
				if (sName2 != null)
				{
					dbParams = new DBParameter("name", DbType.String, sName2.Length, sName2);
					arrParams.Add(dbParams);
				}
				else
				{
					dbParams = new DBParameter("name", DbType.String, sName.Length, sName);
					arrParams.Add(dbParams);
				}
				// NoDriver stays true only while every member id is exactly zero. A -1 member
				// counts as set, and an empty member array leaves NoDriver true.
				NoDriver = true;
				System.Array arrDimIDs = (System.Array) DimIdArray;
				System.Array arrDimMemIDs = (System.Array) DimMemberIdArray;
				if (qE.DBType == EDbType.MsSql)
				{
					// the members go as one list "Dim<n> = <member>, ...": a procedure here takes a fixed number of arguments
					string sDims = "";
					// Example: dim ids {3, 5} with members {12, -1} give the list "Dim3 = 12". The
					// -1 member is left out of the list but still sets NoDriver to false.
					for (i = 0; i < arrDimIDs.Length; i++)
					{
						if ((int) arrDimMemIDs.GetValue(i) != DIM_MEMBER_NULL)
						{
							sDims += (sDims.Length > 0 ? ", " : "") + "Dim" + Convert.ToString(arrDimIDs.GetValue(i), CultureInfo.InvariantCulture) + " = " + Convert.ToString((int) arrDimMemIDs.GetValue(i), CultureInfo.InvariantCulture);
						}
						if ((int) arrDimMemIDs.GetValue(i) != 0)
						{
							NoDriver = false;
						}
					}
					arrParams.Add(new DBParameter("dims", DbType.String, sDims.Length, sDims));
					// With members such as {0, 0} the item is stored as a sub-family instead of
					// the requested type. The changed type also goes to AddParents, which then
					// only adds a root hierarchy entry.
					if (NoDriver)
					{
						ItemType = (int) EItemType.SUBFAMILYTYPE;
						dbParams = (DBParameter) arrParams[1];
						arrParams.RemoveAt(1);
						dbParams.value = ItemType;
						arrParams.Insert(1, dbParams);
					}
				}
				else if (qE.DBType == EDbType.Oracle)
				{
					// Oracle gets one Dim<id> parameter for each dimension id returned by
					// GetDimIds, in that dataset's order. The procedure therefore receives every
					// dimension column, whether or not the caller supplied it.
					_CABMDataSet ds = this.GetDimIds(lModelId);
					Hashtable ht = new Hashtable();
					for (i = 0; i < arrDimIDs.Length; i++)
					{
						// Hashtable.Add throws on a repeated dimension id, which lands in the
						// catch below and aborts the add.
						ht.Add(Convert.ToInt32(arrDimIDs.GetValue(i), NumberFormatInfo.InvariantInfo), arrDimMemIDs.GetValue(i));
					}
					for (i = 0; i < ht.Count; i++)
					{
						Global.WriteToLog("DimId=" + arrDimIDs.GetValue(i) + "Value =" + ht[arrDimIDs.GetValue(i)]);
					}
					int DimId;
					// The dataset may be the cached one shared with other calls, so it is rewound
					// before reading.
					ds.MoveFirst();
					while (!ds.adoEOF)
					{
						DimId = Convert.ToInt32(ds.GetCollect(0), NumberFormatInfo.InvariantInfo);
						if (ht.Contains(DimId))
						{
							// A -1 member and a dimension the caller did not supply both become
							// DBNull. Any other member is sent as an Int32 value.
							if ((int) ht[DimId] != DIM_MEMBER_NULL)
							{
								dbParams = new DBParameter("Dim" + DimId.ToString(NumberFormatInfo.InvariantInfo), DbType.Int32, (int) ht[DimId]);
								arrParams.Add(dbParams);
							}
							else
							{
								dbParams = new DBParameter("Dim" + DimId.ToString(NumberFormatInfo.InvariantInfo), DbType.Int32, DBNull.Value);
								arrParams.Add(dbParams);
							}
							if ((int) ht[DimId] != 0)
							{
								NoDriver = false;
							}
						}
						else
						{
							dbParams = new DBParameter("Dim" + DimId.ToString(NumberFormatInfo.InvariantInfo), DbType.Int32, DBNull.Value);
							arrParams.Add(dbParams);
						}
						Global.WriteToLog(dbParams.name + "=" + dbParams.value);
						ds.MoveNext();
					}
					if (NoDriver)
					{
						ItemType = (int) EItemType.SUBFAMILYTYPE;
						dbParams = (DBParameter) arrParams[1];
						arrParams.RemoveAt(1);
						dbParams.value = ItemType;
						arrParams.Insert(1, dbParams);
					}
				}

				// The insert runs first, and AddParents then works on lItemId with the type that
				// was actually stored.
				qE.RunSP(SP_A_Account_Add, true, (DBParameter[]) arrParams.ToArray(typeof(DBParameter)));
				
				// Call Recursively to add Entire parent Hierarchy..
				this.AddParents(lModelId, lItemId, (EItemType) ItemType, PeriodId, ScenarioId, ModuleId, DimIdArray, DimMemberIdArray, sRefnum, sName);
				// SetComplete votes to commit the COM+ transaction this component supports, and
				// SetAbort in the catch votes against it.
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, modName, "AddAccount");
			}
		}
		
		#endregion
		#region Private Methods
		/// <summary>
		/// For each dimension view of the model and module, makes sure lItemId has a hierarchy
		/// entry and that its parent level exists. A sub-family gets an entry with parent id 0 only
		/// when it has none yet. Other types get their parent arrays from GetParentInfo, then reuse
		/// an existing family item id for those dimensions or draw a new one. They record the entry
		/// and, if that parent has no item in this period and scenario, add it through AddAccount,
		/// which climbs one more level.
		/// </summary>
		private void AddParents(int lModelId, int lItemId, EItemType eType, int iPeriodId, int iScenarioId, int iModuleId, object vDimIds, object vDimMemberIds, string sRefnum, string sName)
		{
			cDimView oDimView  = null;
			System.Array arrDimViewIds = null;
			ITakeANumber oTakeANum = null;
			cDimViewHierarchy oHierarchy = null;
			cDimViewHierarchyUpdate oHierarchyUpd = null;
			System.Array arrParentDimMemIds  = null;
			object vParentDimIds = null;
			string sParentRefnum = null;
			string sParentName = null;
			int lDimViewId = 0;
			int lTerminalDimMemberId = 0;
			int lDimViewIndex;
			int lItemIdForDimView;
			int lParentItemId;
			try
			{
				oDimView = new cDimView();
				oHierarchy = new cDimViewHierarchy();
				oHierarchyUpd = new cDimViewHierarchyUpdate();
				oTakeANum = new cTakeANumber();

				// GetRows yields a field-by-record array, where index 0 of the first dimension is
				// the view id and the second dimension runs over the records.
				arrDimViewIds = (System.Array) oDimView.GetDimViewIds(lModelId, (short) iModuleId).GetRows();
				for (lDimViewIndex = 0; lDimViewIndex < arrDimViewIds.GetLength(1); lDimViewIndex++)
				{
					lDimViewId = Convert.ToInt32(arrDimViewIds.GetValue(0, lDimViewIndex), NumberFormatInfo.InvariantInfo);
					
					if (eType == EItemType.SUBFAMILYTYPE)
					{
						// GetParentId returns -1 when the item has no entry in this view, so
						// existing entries are not written again.
						if (oHierarchy.GetParentId(lModelId, lDimViewId, lItemId) == - 1)
						{
							oHierarchyUpd.AddHierarchyEntry(lModelId, lDimViewId, lItemId, 0, 0, "", "");
						}
					}
					else
					{
						GetParentInfo(lModelId, lDimViewId, eType, vDimIds, vDimMemberIds, ref vParentDimIds, ref arrParentDimMemIds, ref sParentRefnum, ref sParentName, ref lTerminalDimMemberId);

						// BUG FIX:01300: If the member displayname & reference is of a dimmember lis,
						// then set the parent  name  & reference for the dimmember
						if (eType == EItemType.DRIVER || eType == EItemType.COMMENT)
						{
							// Drivers and comments take the reference and name from columns 2 and
							// 3 of the terminal member chosen by GetParentInfo. These values
							// replace what the caller passed for the rest of the view loop.
							IDimMember oDimMember = (IDimMember) new cDimMember();
							System.Array arrDimMember = (System.Array) oDimMember.GetById(lModelId, lTerminalDimMemberId).GetRows();
							sRefnum = (string) arrDimMember.GetValue(2, 0);
							sName = (string) arrDimMember.GetValue(3, 0);
							((IDisposable) oDimMember).Dispose();
						}

						// This lookup ignores period and scenario, so a parent already present in
						// another period keeps the same item id here.
						lItemIdForDimView  = this.GetIdByDim(lModelId, vParentDimIds, arrParentDimMemIds, iModuleId, (int) EItemType.FAMILYTYPE);
						if (lItemIdForDimView == - 1)
						{
							string vTableOrColumnName = "ItemId";
							// No family item with these dimensions exists in any period, so
							// GetANumber is asked for a new value under the name ItemId.
							lItemIdForDimView = oTakeANum.GetANumber(lModelId, vTableOrColumnName);
						}
						if (oHierarchy.GetParentId(lModelId, lDimViewId, lItemId) == - 1)
						{
							oHierarchyUpd.AddHierarchyEntry(lModelId, lDimViewId, lItemId, lItemIdForDimView, lTerminalDimMemberId, sRefnum, sName);
						}
						
						// The chain of parents stops here once the parent already exists for this
						// period and scenario. Otherwise AddAccount inserts it with the parent
						// reference and name, and that call's AddParents continues from it.
						lParentItemId  = this.GetIdByDimPeriodScenario(lModelId, vParentDimIds, arrParentDimMemIds, iModuleId, iPeriodId, iScenarioId, (int) EItemType.FAMILYTYPE);
						if (lParentItemId == - 1)
						{
							AddAccount(lModelId, lItemIdForDimView, sParentName, sParentRefnum, iPeriodId, iScenarioId, iModuleId, vParentDimIds, arrParentDimMemIds, (int) EItemType.FAMILYTYPE);
						}
					}
				}
				oDimView.Dispose();
				oHierarchy.Dispose();
				oHierarchyUpd.Dispose();
				((IDisposable) oTakeANum).Dispose();
			}
			catch (Exception e)
			{
				// Unlike the public methods, this catch casts no transaction vote itself.
				Global.CtxRaiseError(e, modName, "AddParents");
			}
		} // Function AddParents()


		/// <summary>
		/// Works out the dimension and member arrays one level up from the given ones within one
		/// dimension view. It also returns the parent's reference and name and the member that was
		/// raised. The outputs are sized to the view's dimension order: the input is copied to the
		/// front, and view dimensions the input lacks are appended with member 1. The first
		/// non-zero member in view order is then replaced by its parent, and the name comes from
		/// the first non-zero member from there on, or is "All" when none is left.
		/// </summary>
		private void GetParentInfo(int lModelId, int lDimViewId, EItemType eType, object vDimIds, object vDimMemberIds, ref object vParentDimIds, ref System.Array vParentDimMemberIds, ref string sParentRefnum, ref string sParentName, ref int lTerminalDimMemberId)
		{
			cDimViewOrder oDimViewOrder = null;
			cDimMember oDimMember = null;
			System.Array arrDimViewOrderIds = null;
			_CABMDataSet ds = null;
			bool FoundParent = false;
			int loopIndex = 0;
			// loop index through the DimViews
			ListDictionary mapIdxToNewDimView = null;
			int mapKey = 0;
			// index in new arrays
			int sizeNewArrays = 0;
			// index until where the new arrays are filled
			int iParentDimMemberId = 0;
			// temporary storage of a DimMember
			int lDimMemParentId = 0;
			// parent of the DimMember
			try
			{
				// input goes here..
				System.Array arrDimIds = (System.Array) vDimIds;
				System.Array arrDimMemberIds = (System.Array) vDimMemberIds;
				mapIdxToNewDimView = new ListDictionary();
				oDimViewOrder = new cDimViewOrder();
				oDimMember = new cDimMember();
				// Get One level details of the passed DimView..
				arrDimViewOrderIds = (System.Array) oDimViewOrder.GetDimViewOrder(lModelId, lDimViewId, false).GetRows();
				// Resize new arrays to handle old values and one new level of a possible new dimview
				vParentDimIds = System.Array.CreateInstance(typeof(int), arrDimViewOrderIds.GetLength(1));
				vParentDimMemberIds = System.Array.CreateInstance(typeof(int), arrDimViewOrderIds.GetLength(1));
				sizeNewArrays = arrDimIds.Length;
				// Fill vParentDimIds array with old DimView ids
				// Fill the index to the new Dim arrays into a map
				for (loopIndex = 0; loopIndex < sizeNewArrays; loopIndex++)
				{
					// The map is keyed by the boxed input ids and later searched with boxed Int32
					// ids, so input ids must be Int32 to be found.
					mapIdxToNewDimView.Add(arrDimIds.GetValue(loopIndex), loopIndex);
					((Array) vParentDimIds).SetValue(arrDimIds.GetValue(loopIndex), loopIndex);
					vParentDimMemberIds.SetValue(arrDimMemberIds.GetValue(loopIndex), loopIndex);
				}
				// Find the new DimView in the returned result.
				// Dimview returned = All previous Dim views + atleast new Dimview.
				for (loopIndex = 0; loopIndex < arrDimViewOrderIds.GetLength(1); loopIndex++)
				{
					// Stops as soon as every slot is filled, which happens when the input already
					// covers all dimensions of the view.
					if (sizeNewArrays == arrDimViewOrderIds.GetLength(1))
					{
						// New DimVIew is already in the old list..this is BAD!
						break;
					}
					mapKey = - 1;
					try
					{
						int lDimView = Convert.ToInt32(arrDimViewOrderIds.GetValue(0, loopIndex), NumberFormatInfo.InvariantInfo);
						// find the DimViewId in the old arrays
						mapKey = (int) mapIdxToNewDimView[lDimView];
					}
					catch (Exception)
					{
					}
					// Does not matter if outOfBoundsException or Just Null
					if (mapKey < 0)
					{
						// Fill vParentDimIds array with the new DimView id
						((Array) vParentDimIds).SetValue(Convert.ToInt32(arrDimViewOrderIds.GetValue(0, loopIndex), NumberFormatInfo.InvariantInfo), sizeNewArrays);
						// since we are not going to deal with members anyway
						vParentDimMemberIds.SetValue(1, sizeNewArrays);
						// Appended dimensions are registered in the map as well, so the walk in
						// view order below finds their slots.
						mapIdxToNewDimView.Add(Convert.ToInt32(arrDimViewOrderIds.GetValue(0, loopIndex), NumberFormatInfo.InvariantInfo), sizeNewArrays);
						sizeNewArrays ++;
						// one more DimView id is added in the new arrays
					}
				}
				FoundParent = false;
				object o	= null;
				mapKey = 0;
				// Example: view order [A, B], input A with member 7, and B appended with 1. A
				// comes first and 7 is non-zero, so 7 becomes the terminal member. If 7's parent
				// is 4, slot A becomes 4 and the name is read from member 4.
				for (loopIndex = 0; loopIndex < arrDimViewOrderIds.GetLength(1); loopIndex++)
				{
					int lDimView = Convert.ToInt32(arrDimViewOrderIds.GetValue(0, loopIndex), NumberFormatInfo.InvariantInfo);
					o = mapIdxToNewDimView[lDimView];
					mapKey = 0;
					if (o != null)
					{
						mapKey = (int) mapIdxToNewDimView[lDimView];
					}
					iParentDimMemberId = (int) vParentDimMemberIds.GetValue(mapKey);
					// Zero members are skipped. Only the first non-zero one in view order is
					// raised, which is why each path out of this block breaks.
					if (iParentDimMemberId != 0)
					{
						lTerminalDimMemberId = iParentDimMemberId;
						// A driver or comment whose member still has children stays on that
						// member. The arrays are left unchanged, and the member itself supplies
						// the name below.
						if (eType == EItemType.DRIVER || eType == EItemType.COMMENT)
						{
							// check whether an account can be added here at all
							if (oDimMember.GetChildCount(lModelId, iParentDimMemberId) > 0)
							{
								// found a non leaf
								lDimMemParentId = iParentDimMemberId;
								FoundParent = true;
								break;
							}
						}

						// Get the parent DimMember's reference and name
						ds = oDimMember.GetById(lModelId, iParentDimMemberId);
						// GetById must return the member's row. A null or empty set raises an
						// exception, which the catch reports.
						if (ds == null)
						{
							Exception assertionFailedEx = new Exception("Assertion Failed");
							throw assertionFailedEx;
						}
						if (ds.RecordCount == 0)
						{
							// the DimMember Id given doesn't exist, why??
							Exception assertionFailedEx = new Exception("Assertion Failed");
							throw assertionFailedEx;
						}
						ds.Read();
						// Column 1 of a member row holds its parent member id. Columns 2 and 3 are
						// read further down as the reference and name.
						lDimMemParentId = Convert.ToInt32(ds.GetCollect(1), NumberFormatInfo.InvariantInfo);
						ds.Terminate();
						// find the parent of this DimMemberId
						// Get the Parent Member Id and replace in the DimMemberIds array
						vParentDimMemberIds.SetValue(lDimMemParentId, mapKey);
						FoundParent = true;
						break;
					}
				}
				// Reached when every member in view order is zero, so there is no member to raise.
				if (!FoundParent)
				{
					// What The FUCK... this is really BAD
					Exception assertionFailedEx = new Exception("Assertion Failed");
					throw assertionFailedEx;
				}
				// A zero parent means the raised member was at the top. The walk moves on in view
				// order and takes the next member unchanged until it finds a non-zero one.
				// Example: if member 7 in A has parent 0 and B holds 1, the name comes from member
				// 1. Running off the end gives "All" for both the reference and the name.
				while (lDimMemParentId == 0)
				{
					// Found the first None
					// if this is the last DimMember then we need to do something special!
					// basically it could be the last place where a None is found , explore the next place to get a
					// non none value
					if (++loopIndex >= arrDimViewOrderIds.GetLength(1))
					{
						// no more parents left
						sParentRefnum = "All";
						sParentName = "All";
						// This early return disposes the helpers itself, because the disposal at
						// the end of the try is skipped.
						oDimViewOrder.Dispose();
						oDimMember.Dispose();
						// Exit This Method,
						return;
					}
					else
					{
						int lDimView = Convert.ToInt32(arrDimViewOrderIds.GetValue(0, loopIndex), NumberFormatInfo.InvariantInfo);
						o = mapIdxToNewDimView[lDimView];
						if (o != null)
						{
							mapKey = (int) mapIdxToNewDimView[lDimView];
						}
						lDimMemParentId = (int) vParentDimMemberIds.GetValue(mapKey);
						vParentDimMemberIds.SetValue(lDimMemParentId, mapKey);
					}
				}
				// The reference and name come from columns 2 and 3 of whichever member ended the
				// walk.
				ds = oDimMember.GetById(lModelId, lDimMemParentId);
				if (ds == null)
				{
					Exception assertionFailedEx = new Exception("Assertion Failed");
					throw assertionFailedEx;
				}
				if (ds.RecordCount == 0)
				{
					// the DimMember Id given doesn't exist, why??
					Exception assertionFailedEx = new Exception("Assertion Failed");
					throw assertionFailedEx;
				}
				sParentRefnum = (string) ds.GetCollect(2);
				sParentName = (string) ds.GetCollect(3);
				ds.Terminate();
				oDimViewOrder.Dispose();
				oDimMember.Dispose();
			}
			catch (Exception e)
			{
				// No transaction vote is cast here, and the ref outputs keep whatever had been set
				// before the failure.
				Global.CtxRaiseError(e, modName, "GetParentInfo");
			}
		} // Function GetParentInfo()

		/// <summary>
		/// Returns the id of the first item in the module whose type and Dim columns match,
		/// ignoring period and scenario, or -1 when none does. Asking for FAMILYTYPE also matches
		/// SUBFAMILYTYPE items.
		/// </summary>
		public int GetIdByDim(int lModelId, object lDimIDArray, object lDimMemIdArray, int iModuleId, int iItemType)
		{
			_CABMDataSet ds = null;
			int lItemId = - 1;
			
			try {
				System.Array arrDimIDs = (System.Array) lDimIDArray;
				System.Array lngDimMemIdArray = (System.Array) lDimMemIdArray;
				ETables[] arrSelTables = {	ETables.ITEM};
				EProperty[] arrSelProperties = {EProperty.ItemId};
				DBParameter dbParams;
				m_queryGen.FormSelectStmt(arrSelTables, arrSelProperties, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ModuleId, CompareOperator.EqualTo);	
				ArrayList arrParameters = new ArrayList();		
				dbParams = new DBParameter("ModuleId", DbType.Int32, iModuleId);
				arrParameters.Add(dbParams);
				if (iItemType == (int) EItemType.FAMILYTYPE)
				{
					ArrayList arrFields = new ArrayList();
					arrFields.Add((int) EItemType.FAMILYTYPE);
					arrFields.Add((int) EItemType.SUBFAMILYTYPE);
					m_queryGen.WherePhrase.AddINCondition(arrSelTables[0], EProperty.ItemType, arrFields.ToArray(typeof(int)));
				}
				else
				{
					m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemType, CompareOperator.EqualTo);
					dbParams = new DBParameter("Type", DbType.Int32, iItemType);
					arrParameters.Add(dbParams);
				}
				// The dimension and member arrays must have the same length. Otherwise an
				// exception with an empty message goes to the catch, and lItemId still holds -1
				// there.
				if (arrDimIDs.Length != (lngDimMemIdArray.Length))
				{
					Exception assertionFailedEx = new Exception("");
					throw assertionFailedEx;
				}
				// Adds conditions for the listed dimensions and also for every other dimension of
				// the model, so the match takes all Dim columns into account.
				GetDimMemberWhereClause(lModelId, arrDimIDs, lngDimMemIdArray, m_queryGen, ref arrParameters);

				string query = m_queryGen.GenerateQuery();
				ds = qE.RunSQLReturnDS(query, true, (DBParameter[]) arrParameters.ToArray(typeof(DBParameter)));
				if (!ds.HasRows)
				{
					lItemId = - 1;
				}
				else
				{
					// Only the first row is used when several items match.
					lItemId = Convert.ToInt32(ds.GetCollect(0), NumberFormatInfo.InvariantInfo);
				}
				if (ds != null)
					ds.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				if (ds != null)
					ds.Terminate();
				Global.CtxRaiseError(e, modName, "GetIdByDim");
			}
			return lItemId;
			// END GetIdByDim
		}

		/// <summary>
		/// Appends Dim&lt;n&gt; conditions to the builder it is given, and a parameter for each
		/// real member. A -1 member gets an EqualOrNull test on DBNull and no parameter. Afterwards
		/// every dimension id from GetDimIds that was not supplied gets an EqualOrNull test on
		/// null. Example: dims {3, 5} with members {12, -1} add Dim3 equal to parameter 12, a null
		/// test on Dim5, and null tests on the model's other dimensions.
		/// </summary>
		private void GetDimMemberWhereClause(int lModelId, System.Array lDimIds, System.Array lDimMemberIds, QueryGen m_queryGen, ref ArrayList parameters)
		{
			Hashtable arrFoundDimIds = new Hashtable();
			try
			{
				for (int i	= 0; i < lDimIds.Length; i++)
				{
					if (((int) lDimMemberIds.GetValue(i)) == DIM_MEMBER_NULL)
					{
						m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, "Dim" + Convert.ToString(lDimIds.GetValue(i), CultureInfo.InvariantCulture), Convert.DBNull, false, CompareOperator.EqualOrNull);
					}
					else
					{
						m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, "Dim" + Convert.ToString(lDimIds.GetValue(i), CultureInfo.InvariantCulture), CompareOperator.EqualTo);
						DBParameter parameter = new DBParameter("Dim" + Convert.ToString(lDimIds.GetValue(i), CultureInfo.InvariantCulture), DbType.Int32, (int) lDimMemberIds.GetValue(i));
						parameters.Add(parameter);
					}
					// Hashtable.Add throws on a repeated dimension id, which ends the method in
					// the catch.
					arrFoundDimIds.Add(lDimIds.GetValue(i), true);
				}
				int  DimId = 0;
				_CABMDataSet ds = GetDimIds(lModelId);
				// The dataset may be the cached one, so it is rewound before it is read.
				ds.MoveFirst();
				while (ds.Read())
				{
					bool foundAndRevelant = false;
					object res = ds.GetCollect(0);
					// The id column comes back as Int32 or Decimal depending on the database, and
					// both are turned into an int.
					if(res.GetType() == typeof(int))
						DimId = (int)res;
					else if(res.GetType() == typeof(Decimal))
						DimId = (int)(Decimal)res;
					try
					{

						// An id missing from the table yields null, and unboxing null throws, so
						// foundAndRevelant stays false for dimensions the caller did not supply.
						foundAndRevelant = (bool) arrFoundDimIds[DimId];
					}
					catch (Exception)
					{
					}
				
					if (! foundAndRevelant)
					{
						// Consider only those dimviews which are not already passed.
						m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, "Dim" + Convert.ToString(ds.GetCollect(0), CultureInfo.InvariantCulture), null, false, CompareOperator.EqualOrNull);
					}
					ds.MoveNext();
				}
			}
			catch (Exception e)
			{
				Global.CtxRaiseError(e, modName, "GetDimMemberWhereClause");
			}
		} // function

		/// <summary>
		/// Returns the dataset of dimension ids for the model, taken from the cache when it holds
		/// this model. Otherwise it runs a query on its own QueryGen, so a statement the caller is
		/// building on m_queryGen is left intact.
		/// </summary>
		private _CABMDataSet GetDimIds(int lModelId)
		{	
			_CABMDataSet ds = null;
			try
			{
				//Defect 1227 
				try
				{
					// On first use m_cModelDimensions is null and the lookup throws. The catch
					// treats that the same way as a missing key, as a miss.
					ds = (_CABMDataSet) m_cModelDimensions[lModelId];
				}
				catch (Exception)
				{
					ds = null;
				}
				if (ds == null)
				{
					ETables[] arrSelTables1 = {ETables.DIMENSIONVIEW};
					
					string[] arrSelColumns1 = {"Id"};
					QueryGen m_queryGen1 = new QueryGen();
					// First builds a subquery over DIMENSIONVIEW. It then reuses the builder to
					// select Id from DIMVIEWORDER where ItemId is not in that subquery, ordered by
					// ItemId ascending. Callers read column 0 as the dimension id.
					m_queryGen1.FormSelectStmt(arrSelTables1, arrSelColumns1, lModelId);
					m_queryGen1.WherePhrase.AddCompareCondition(ETables.DIMENSIONVIEW, EProperty.DimViewId, ETables.DIMVIEWORDER, EProperty.ItemId, CompareOperator.EqualTo);
					m_queryGen1.SetSelectColumnTableMap("0=0");
					string sSql = m_queryGen1.GenerateQuery();
					ETables[] arrSelTables = {ETables.DIMVIEWORDER};
					string[] arrSelColumns = {"Id"};
					m_queryGen1.FormSelectStmt(arrSelTables, arrSelColumns, lModelId);
					m_queryGen1.SetSelectColumnTableMap("0=0");
					m_queryGen1.WherePhrase.AddNotINCondition(arrSelTables[0], EProperty.ItemId, sSql);
					m_queryGen1.CreateOrderBy(OrderByDirection.Ascending, EProperty.ItemId, ETables.DIMVIEWORDER);
					string query = m_queryGen1.GenerateQuery();
					ds = qE.RunSQLReturnDS(query, true);
					if (ds == null)
					{
						Exception assertionFailedEx = new Exception("Assertion Failed");
						throw assertionFailedEx;
					}
					// A new table replaces the old one, so the cache ends up holding only this
					// model.
					m_cModelDimensions = new Hashtable();
					m_cModelDimensions.Add(lModelId, ds);
					m_queryGen1.Dispose();
				}
			}
			catch (Exception e)
			{
				Global.CtxRaiseError(e, modName, "GetDimIds");
			}
			return ds;
		}

		/// <summary>
		/// Same lookup as GetIdByDim, with period and scenario filters added. AddParents uses it to
		/// decide whether a parent item still has to be created for this period and scenario.
		/// </summary>
		public int GetIdByDimPeriodScenario(int lModelId, object lDimIDArray, object lDimMemIdArray, int iModuleId, int iPeriodId, int iScenarioId, int iItemType)
		{
			_CABMDataSet ds = null;
			int lItemId = - 1;

			try {
				System.Array arrDimIDs = (System.Array) lDimIDArray;
				System.Array lngDimMemIdArray = (System.Array) lDimMemIdArray;
				ETables[] arrSelTables = {ETables.ITEM};
				EProperty[] arrSelProperties = {EProperty.ItemId};
				
				m_queryGen.FormSelectStmt(arrSelTables, arrSelProperties, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ModuleId, CompareOperator.EqualTo);
				
				DBParameter dbParams;
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemPeriodId, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemScenarioId, CompareOperator.EqualTo);
				ArrayList arrParameters = new ArrayList();
				
				// ModuleId, PeriodId and ScenarioId are added in the same order as their
				// conditions, ahead of the optional Type and Dim parameters.
				dbParams = new DBParameter("ModuleId", DbType.Int32, iModuleId);
				arrParameters.Add(dbParams);
				dbParams = new DBParameter("PeriodId", DbType.Int32, iPeriodId);
				arrParameters.Add(dbParams);
				dbParams = new DBParameter("ScenarioId", DbType.Int32, iScenarioId);
				arrParameters.Add(dbParams);
				
				if (iItemType == (int) EItemType.FAMILYTYPE)
				{
					ArrayList arrFields = new ArrayList();
					arrFields.Add((int) EItemType.FAMILYTYPE);
					arrFields.Add((int) EItemType.SUBFAMILYTYPE);
					m_queryGen.WherePhrase.AddINCondition(arrSelTables[0], EProperty.ItemType, arrFields.ToArray(typeof(int)));
				}
				else
				{
					m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemType, CompareOperator.EqualTo);
					dbParams = new DBParameter("Type", DbType.Int32, iItemType);
					arrParameters.Add(dbParams);
				}
				
				if (arrDimIDs.Length != (lngDimMemIdArray.Length))
				{
					Exception assertionFailedEx = new Exception("");
					throw assertionFailedEx;
				}
				GetDimMemberWhereClause(lModelId, arrDimIDs, lngDimMemIdArray, m_queryGen, ref arrParameters);
				string query = m_queryGen.GenerateQuery();
				ds = qE.RunSQLReturnDS(query, true, (DBParameter[]) arrParameters.ToArray(typeof(DBParameter)));
				if (!ds.HasRows)
				{
					lItemId = - 1;
				}
				else
				{
					lItemId = Convert.ToInt32(ds.GetCollect(0), NumberFormatInfo.InvariantInfo);
				}
				if (ds != null)
					ds.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				if (ds != null)
					ds.Terminate();
				Global.CtxRaiseError(e, modName, "GetIdByDimPeriodScenario");
			}
			return lItemId;
			// END GetIdByDimPeriodScenario
		}

		/// <summary>
		/// Looks up an item by module, period, scenario and reference, with the same FAMILYTYPE
		/// rule as GetIdByDim. Returns the first match, or -1. sReference must not be null, as its
		/// length sizes the parameter.
		/// </summary>
		public int GetIdByReferencePeriodScenario(int lModelId, string sReference, int iPeriodId, int iScenarioId, int iModuleId, int iItemType)
		{
			_CABMDataSet ds = null;
			int lItemId = - 1;
			
			try {
				ArrayList arrParameters = new ArrayList();
				DBParameter dbParameter;
				ETables[] arrSelTables = {ETables.ITEM};
				EProperty[] arrSelProperties = {EProperty.ItemId};
				m_queryGen.FormSelectStmt(arrSelTables, arrSelProperties, lModelId);
				
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ModuleId, CompareOperator.EqualTo);
				dbParameter = new DBParameter("ModuleId", DbType.Int32, iModuleId);
				arrParameters.Add(dbParameter);
				
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemPeriodId, CompareOperator.EqualTo);
				dbParameter = new DBParameter("PeriodId", DbType.Int32, iPeriodId);
				arrParameters.Add(dbParameter);
				
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemScenarioId, CompareOperator.EqualTo);
				dbParameter = new DBParameter("ScenarioId", DbType.Int32, iScenarioId);
				arrParameters.Add(dbParameter);
				
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemRefnum, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCaseFunctionToWhereColumns("3=1");
				dbParameter = new DBParameter("RefNum", DbType.String, sReference.Length, sReference);
				arrParameters.Add(dbParameter);
				
				if (iItemType == (int) EItemType.FAMILYTYPE)
				{
					ArrayList arrFields = new ArrayList();
					arrFields.Add((int) EItemType.FAMILYTYPE);
					arrFields.Add((int) EItemType.SUBFAMILYTYPE);
					m_queryGen.WherePhrase.AddINCondition(arrSelTables[0], EProperty.ItemType, arrFields.ToArray(typeof(int)));
				}
				else
				{
					m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemType, CompareOperator.EqualTo);
					dbParameter = new DBParameter("Type", DbType.Int32, iItemType);
					arrParameters.Add(dbParameter);
				}
				// Perform Queries
				string query = m_queryGen.GenerateQuery();
				ds = qE.RunSQLReturnDS(query, true, (DBParameter[]) arrParameters.ToArray(typeof(DBParameter)));
				
				// Parse Result
				if (!ds.HasRows)
				{
					lItemId = - 1;
				}
				else
				{
					lItemId = Convert.ToInt32(ds.GetCollect(0), NumberFormatInfo.InvariantInfo);
				}
				if (ds != null)
					ds.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				if (ds != null)
					ds.Terminate();
				Global.CtxRaiseError(e, modName, "GetIdByReferencePeriodScenario");
			}
			return lItemId;
			// END GetIdByReferencePeriodScenario
		}

		/// <summary>
		/// Finds an item with these dimension members in any period or scenario and reports its id,
		/// name and reference. It also reports whether any returned row has the requested period
		/// and scenario. Unlike the other lookups it returns 0, not -1, when nothing matches.
		/// </summary>
		public int FindExistingIdByDimRef(int lModelId, object lDimIDArray, object lDimMemIdArray, int lPeriodId, int lScenarioId, int iModuleId, int iItemType, out bool bExistsInThisPeriod, out string sExistingNames, out string sExistingReference)
		{
			_CABMDataSet ds = null;
			int lItemId = 0;
			// The out values are set before the try, so they already hold empty strings and false
			// if the lookup fails.
			sExistingNames = "";
			sExistingReference = "";
			bExistsInThisPeriod = false;
			
			try
			{
				System.Array arrDimIDs = (System.Array) lDimIDArray;
				System.Array lngDimMemIdArray = (System.Array) lDimMemIdArray;
				ETables[] arrSelTables = {ETables.ITEM};
				EProperty[] arrSelProperties = {EProperty.ItemId, EProperty.ItemName, EProperty.ItemRefnum, EProperty.ItemPeriodId, EProperty.ItemScenarioId};
				DBParameter dbParams;
				
				m_queryGen.FormSelectStmt(arrSelTables, arrSelProperties, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ModuleId, CompareOperator.EqualTo);
				ArrayList arrParameters = new ArrayList();

				dbParams = new DBParameter("ModuleId", DbType.Int32, iModuleId);
				arrParameters.Add(dbParams);

				if (iItemType == (int) EItemType.FAMILYTYPE)
				{
					ArrayList arrFields = new ArrayList();
					arrFields.Add((int) EItemType.FAMILYTYPE);
					arrFields.Add((int) EItemType.SUBFAMILYTYPE);
					m_queryGen.WherePhrase.AddINCondition(arrSelTables[0], EProperty.ItemType, arrFields.ToArray(typeof(int)));
				}
				else
				{
					m_queryGen.WherePhrase.AddCompareCondition(arrSelTables[0], EProperty.ItemType, CompareOperator.EqualTo);
					dbParams = new DBParameter("Type", DbType.Int32, iItemType);
					arrParameters.Add(dbParams);
				}
				
				if (arrDimIDs.Length != (lngDimMemIdArray.Length))
				{
					Exception assertionFailedEx = new Exception("");
					throw assertionFailedEx;
				}
				GetDimMemberWhereClause(lModelId, arrDimIDs, lngDimMemIdArray, m_queryGen, ref arrParameters);
				string query = m_queryGen.GenerateQuery();
				ds = qE.RunSQLReturnDS(query, true, (DBParameter[]) arrParameters.ToArray(typeof(DBParameter)));
				if (!ds.HasRows)
				{
					lItemId = 0;
					sExistingNames = "";
					sExistingReference = "";
					bExistsInThisPeriod = false;
				}
				else
				{
					// The id, name and reference come from the first row, and a DBNull name or
					// reference becomes an empty string.
					lItemId = Convert.ToInt32(ds.GetCollect(0), NumberFormatInfo.InvariantInfo);
					sExistingNames = "";
					sExistingReference = "";
					if (ds.GetCollect(1) != Convert.DBNull)
					{
						sExistingNames = (string) ds.GetCollect(1);
					}
					if (ds.GetCollect(2) != Convert.DBNull)
					{
						sExistingReference = (string) ds.GetCollect(2);
					}
					DataSet result = ds.Dataset;
					DataTable tbl = result.Tables[0];
					DataRow[] res;
					// DataTable.Select filters the rows already fetched. For example, period 3 and
					// scenario 1 give the filter "PeriodId=3 AND ScenarioId=1".
					res = tbl.Select("PeriodId=" + lPeriodId.ToString() + " AND ScenarioId=" + lScenarioId.ToString());
					if (res.Length > 0)
					{
						bExistsInThisPeriod = true;
					}
					else
					{
						bExistsInThisPeriod = false;
					}
				}
				if (ds != null)
					ds.Terminate();
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				if (ds != null)
					ds.Terminate();
				Global.CtxRaiseError(e, modName, "FindExistingIdByDimRef");
			}
			return lItemId;
			// END FindExistingIdByDimRef
		}

		/// <summary>
		/// Runs UpdateAccount2 with the name, reference and driver side effects switched on.
		/// </summary>
		public void UpdateAccount(int lModelId, int lModuleId, int lItemId, int lUnused1, int lPeriodId, int lScenarioId, object vFieldValues)
		{	
			UpdateAccount2(lModelId, lModuleId, lItemId, lUnused1, lPeriodId, lScenarioId, vFieldValues, true);
		} // UpdateAccount

		/// <summary>
		/// Writes a list of field values to one item row, identified by item, module, period and
		/// scenario, with a single UPDATE. Each field's property id is mapped to a column and data
		/// type. Name, reference and driver fields get extra handling when bNeedOptionalSideEffects
		/// is true, and the helper calls may change the column and parameter lists before the
		/// statement is built. Set parameters are named after their columns, and the four key
		/// parameters follow them.
		/// </summary>
		public void UpdateAccount2(int lModelId, int lModuleId, int lItemId, int lUnused1, int lPeriodId, int lScenarioId, object vFieldValues, bool bNeedOptionalSideEffects)
		{
			bool isSpecialColumn;
			string val;
			BusTierHelpers.ModelInfo oModelInfo = new BusTierHelpers.ModelInfo(true);
			BusTierHelpers.DriverInfo oDriverInfo = new BusTierHelpers.DriverInfo(true);
			oModelInfo.ModelId = lModelId;
			oModelInfo.ModuleId = lModuleId;
			oModelInfo.PeriodId = lPeriodId;
			oModelInfo.ScenarioId = lScenarioId;
			BusTierHelpers oBusTierHelpers = new BusTierHelpers();
			int arrCount  = 0, iColCounter;
			string vColumn;
			IFieldValue oFieldValue;
			IPropertyDefinition fnPropDef = new cPropertyDefinition();
			int dataType = 0;
			
			int lUpdatedCount = 0; // used to count values we update finally
			System.Array arrValues = (System.Array) vFieldValues;
			arrCount = arrValues.Length;
			ArrayList values = new ArrayList();
			DBParameter dbParameter;
			bool foundCaseChangeConversion = false;
			double checkNDoubleVal = 0;
			ArrayList arrCols= new ArrayList();
			
			
			try
			{
				for (iColCounter	= 0; iColCounter < arrCount; iColCounter ++)
				{
					isSpecialColumn	= false;
					oFieldValue	= (IFieldValue) arrValues.GetValue(iColCounter);
					
					int iPropId	= oFieldValue.Id;
					if (iPropId == 1001)
					{
						// for all practical purpose the UniqueFull for an item would be the Unique one..
						iPropId	= 1002;
					}
					// Only this column lookup uses the remapped id. The checks below still test
					// the original oFieldValue.Id.
					vColumn	= fnPropDef.GetPropertyColumnNameAndType(lModelId, iPropId, ref dataType);
					if (bNeedOptionalSideEffects)
					{
						// A driver id is only recorded for OnAccountDriverChange below and adds no
						// column here. Its Value must be a boxed Int32.
						if (oFieldValue.Id == (int) EProperty.ItemDriverId && oFieldValue.Value != null)
						{
							oDriverInfo.Id = (int) oFieldValue.Value;
							isSpecialColumn = true;
						}
						// The name and reference get a parameter typed from the value's runtime
						// type. For example, a string becomes a String parameter sized to its
						// length, and null or DBNull becomes DBNull.
						if (oFieldValue.Id == (int) EProperty.ItemName || oFieldValue.Id == (int) EProperty.ItemRefnum)
						{
							// We need to reflect the name / reference change into any references to it
							foundCaseChangeConversion = true;
							arrCols.Add(vColumn);
							if (oFieldValue.Value == null || DBNull.Value.Equals(oFieldValue.Value))
							{
								dbParameter = new DBParameter(vColumn, DbType.Object, DBNull.Value);
								values.Add(dbParameter);
							}
							else
							{
								val = Global.garretra_CStr(oFieldValue.Value);
								if ((oFieldValue.Value.GetType()) == typeof(int))
								{
									dbParameter = new DBParameter(vColumn, DbType.Int32, (int)oFieldValue.Value);
								}
								else if ((oFieldValue.Value.GetType()) == typeof(short))
								{
									dbParameter = new DBParameter(vColumn, DbType.Int16, (short)oFieldValue.Value);
								}
								else if ((oFieldValue.Value.GetType()) == typeof(double))
								{
									dbParameter = new DBParameter(vColumn, DbType.Double, (double) oFieldValue.Value);
								}
								else if ((oFieldValue.Value.GetType()) == typeof(DateTime))
								{
									dbParameter = new DBParameter(vColumn, DbType.DateTime, (DateTime)oFieldValue.Value);
								}
								else if ((oFieldValue.Value.GetType()) == typeof(string))
								{
									dbParameter = new DBParameter(vColumn, DbType.String, val.Length, val);
								}
								else if ((oFieldValue.Value.GetType()) == typeof(float))
								{
									dbParameter = new DBParameter(vColumn, DbType.Single, (float) oFieldValue.Value);
								}
								else
								{
									dbParameter = new DBParameter(vColumn, DbType.Object, oFieldValue.Value);
								}
								values.Add(dbParameter);
							}
							
							isSpecialColumn = true;
						}
					}
					// Mostly TEXT type or Date type
					if (! isSpecialColumn && vColumn	!= "")
					{
						arrCols.Add(vColumn);
						if (oFieldValue.Value == null || DBNull.Value.Equals(oFieldValue.Value))
						{
							// Null values are typed by the column: text columns get a String
							// DBNull and all others an Int32 DBNull.
							if(dataType==(int) EDataType.dtText)
							{
								dbParameter = new DBParameter(vColumn, DbType.String, System.Convert.DBNull);
								values.Add(dbParameter);
							}
							else
							{
								dbParameter = new DBParameter(vColumn, DbType.Int32, DBNull.Value);
								values.Add(dbParameter);
							}
						}
						else
						{	
							val = Global.garretra_CStr(oFieldValue.Value);
							if (dataType == (int) EDataType.dtText)
							{
								// A text column needs a string Value, because the value is cast to
								// string here.
								dbParameter = new DBParameter(vColumn, DbType.String, oFieldValue.Value.ToString().Length, (string) oFieldValue.Value);
								values.Add(dbParameter);
							}
							else
							{
								// double check: the column may expect a double
								bool res;
								// Non-text values are typed from their string form. "42" parses as
								// both a double and an int and goes as Int32 42. "4.5" parses only
								// as a double and goes as Double 4.5. "abc" fails both and goes as
								// an Object parameter holding the raw value.
								res = Double.TryParse(val, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out checkNDoubleVal);
								if (res == true)
								{
									res = int.TryParse(val, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out _); // a failed parse would zero checkNDoubleVal
									if (res == true)
									{
										int intVal = int.Parse(val, NumberFormatInfo.InvariantInfo);
										dbParameter = new DBParameter(vColumn, DbType.Int32, intVal);
									}
									else
									{
										dbParameter = new DBParameter(vColumn, DbType.Double, checkNDoubleVal);
									}
								}
								else
								{
									dbParameter = new DBParameter(vColumn, DbType.Object, oFieldValue.Value);
								}
								values.Add(dbParameter);
							}
						}
						lUpdatedCount++;
					}
				}
				
				// The name/reference helper receives the parameter list by reference along with
				// the column list, so it can change what is written.
				if (foundCaseChangeConversion)
				{
					oBusTierHelpers.OnAccountNameReferenceChange(lModelId, lItemId, ref values, arrCols);
				}
				object dimensionKey = null;
				// The driver step runs only when a driver id other than InvalidValue was recorded
				// and side effects are on. It may return a dimensionKey parameter, which is then
				// written along with the rest.
				if (oDriverInfo.Id != InvalidValue)
				{
					if (bNeedOptionalSideEffects)
					{
						oBusTierHelpers.OnAccountDriverChange(ref oModelInfo, lItemId, ref oDriverInfo, ref dimensionKey, ref arrCols);
					}
				}
				if (dimensionKey != null)
				{
					values.Add((DBParameter) dimensionKey);
				}
				// With no values no UPDATE is run, but the transaction still gets a commit vote.
				if (values.Count > 0)
				{
					ETables[] arrTables = {ETables.ITEM};
					string[] arrSetColumns = (string[]) arrCols.ToArray(typeof(string));
					m_queryGen.FormUpdateStmt(arrTables[0], arrSetColumns, lModelId);
					// The key parameters are appended after all the set parameters, in the order
					// Id, ModuleId, PeriodId, ScenarioId, matching these conditions.
					m_queryGen.WherePhrase.AddCompareCondition(ETables.NULL, EProperty.ItemId, CompareOperator.EqualTo);
					m_queryGen.WherePhrase.AddCompareCondition(ETables.NULL, EProperty.ModuleId, CompareOperator.EqualTo);
					m_queryGen.WherePhrase.AddCompareCondition(ETables.NULL, EProperty.ItemPeriodId, CompareOperator.EqualTo);
					m_queryGen.WherePhrase.AddCompareCondition(ETables.NULL, EProperty.ItemScenarioId, CompareOperator.EqualTo);
					
					dbParameter = new DBParameter("Id", DbType.Int32, lItemId);
					values.Add(dbParameter);
					dbParameter = new DBParameter("ModuleId", DbType.Int32, lModuleId);
					values.Add(dbParameter);
					dbParameter = new DBParameter("PeriodId", DbType.Int32, lPeriodId);
					values.Add(dbParameter);
					dbParameter = new DBParameter("ScenarioId", DbType.Int32, lScenarioId);
					values.Add(dbParameter);
					
					string query = m_queryGen.GenerateQuery();
					qE.RunSQL(query, true, (DBParameter[]) values.ToArray(typeof(DBParameter)));
				}
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, modName, "UpdateAccount2");
			} // END UpdateAccount
		}

		#endregion

		#region PublicMethods

		/// <summary>
		/// Deletes an item and everything below it in one period and scenario. The first query
		/// lists the item's distinct children in the module, period and scenario, and the second
		/// wraps it to add a NoOfChildren column per child. With no children, the item is removed
		/// through Account_DeleteByPS. Otherwise the children are removed first and the method
		/// calls itself again for the item.
		/// </summary>
		public void DeleteAccount(int lModelId, int lModuleId, int lItemId, int lItemType, int lPeriodId, int lScenarioId)
		{
			BusTierHelpers.ModelInfo oModelInfo = new BusTierHelpers.ModelInfo(true);

			oModelInfo.ModelId = lModelId;
			oModelInfo.ModuleId = lModuleId;
			oModelInfo.PeriodId = lPeriodId;
			oModelInfo.ScenarioId = lScenarioId;
			BusTierHelpers oBusTierHelpers = null;

			try
			{
				//Check if the item has any children
				ETables[]  arrSelTables1 = {
											   ETables.ITEMHIERARCHY,
											   ETables.ITEM
										   };
				EProperty[] arrSelProperties1 = {
													EProperty.ItemId,
													EProperty.ItemType
												};
				// The parent, module, period and scenario conditions are bound further down as
				// Parentid, Moduleid, PeriodId and Scenarioid.
				m_queryGen.FormSelectStmt(arrSelTables1, arrSelProperties1, lModelId);
				m_queryGen.SetSelectColumnTableMap("0=1;1=1");
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEMHIERARCHY, EProperty.ChildItemId, ETables.ITEM, EProperty.ItemId, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEMHIERARCHY, EProperty.ParentItemId, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, EProperty.ModuleId, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, EProperty.ItemPeriodId, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, EProperty.ItemScenarioId, CompareOperator.EqualTo);
				// Distinct lists a child once even when several hierarchy rows link it to the
				// parent, as AddParents adds one entry per dimension view.
				m_queryGen.Distinct = true; // important..
				string sSqlIds = m_queryGen.GenerateQuery();
				string sIds = "";
				if(sSqlIds.Length > 0)
				{
					ETables[]  arrSelTables = {ETables.ITEMHIERARCHY};
					String[] strArrCols = {"Id", "Type", "*"};
					m_queryGen.FormSelectStmt(arrSelTables, strArrCols, lModelId);
					m_queryGen.AddColumnAggregations("2=2");
					m_queryGen.AddColumnAliases("2=NoOfChildren");
					m_queryGen.SetSelectColumnTableMap("0=1;1=1"); // Id and Type of the children (the sub-query)
					// The child subquery is right-joined against hierarchy rows, so every child
					// from the subquery is kept. The aggregated third column, aliased
					// NoOfChildren, is grouped per child id and type.
					m_queryGen.CreateJoin(JoinType.right,arrSelTables[0],ETables.DIMVIEWORDER,EProperty.ParentItemId,EProperty.ItemId,sSqlIds);

					// Now get the count of children as well == for those Items..
					m_queryGen.CreateGroupBy(ETables.DIMVIEWORDER, EProperty.ItemId);
					m_queryGen.CreateGroupBy(ETables.DIMVIEWORDER, EProperty.ItemType);
					sIds = m_queryGen.GenerateQuery();
				}
				// Query runs for each entry in the item hierarchy once
				_CABMDataSet oDs = null;

				DBParameter dbParam;
				ArrayList lParams = new ArrayList();

				dbParam = new DBParameter("Parentid", DbType.Int32, lItemId);
				lParams.Add(dbParam);

				dbParam = new DBParameter("Moduleid", DbType.Int32, lModuleId);
				lParams.Add(dbParam);

				dbParam = new DBParameter("PeriodId", DbType.Int32, lPeriodId);
				lParams.Add(dbParam);

				dbParam = new DBParameter("Scenarioid", DbType.Int32, lScenarioId);
				lParams.Add(dbParam);

				oDs = qE.RunSQLReturnDS(sIds, true, (DBParameter[]) lParams.ToArray(typeof(DBParameter)));
				
				// No rows means no children, so the item itself is deleted. Here the delete helper
				// is skipped for sub-family items, while in the child loop below it runs for every
				// type.
				if (oDs.RecordCount <= 0)
				{
					//Delete the item
					if (lItemType != (int)EItemType.SUBFAMILYTYPE)
					{
						oBusTierHelpers = new BusTierHelpers();
						oBusTierHelpers.OnAccountDelete(ref oModelInfo, lItemId);
					}
					String sProcName = Global.FormSPName(oModelInfo.ModelId, "Account_DeleteByPS");
					qE.RunSP(sProcName, true, new DBParameter[] {
						new DBParameter("itemId", DbType.Int32, lItemId),
						new DBParameter("PeriodId", DbType.Int32, lPeriodId),
						new DBParameter("ScenarioId", DbType.Int32, lScenarioId)
					});
				}
				else
				{
					int itemToDelete;
					// Here, we recurse into folder first..
					while (!oDs.adoEOF)
					{
						// conversions to Int32 since oracle stores all numbers as decimal
						int ItemType = Convert.ToInt32(oDs.GetCollect("Type"), NumberFormatInfo.InvariantInfo);
						itemToDelete = Convert.ToInt32(oDs.GetCollect("Id"), NumberFormatInfo.InvariantInfo);
						int NoOfChildren = Convert.ToInt32(oDs.GetCollect("NoOfChildren"), NumberFormatInfo.InvariantInfo);
						// Drivers and comments are deleted directly. Other children with
						// NoOfChildren of 1 or more go to a recursive DeleteAccount, which removes
						// their subtree and them, and the rest fall through to the direct delete.
						switch (ItemType)
						{
							case (int) EItemType.DRIVER:
							{
								break;
							}
							case (int) EItemType.COMMENT:
							{
								break;
							}
							default:
							{
								if (NoOfChildren >= 1)
								{
									DeleteAccount(lModelId, lModuleId, itemToDelete, ItemType, lPeriodId, lScenarioId);
									oDs.MoveNext();
									continue;
								}
								break;
							}
						}
						oBusTierHelpers = new BusTierHelpers();
						oBusTierHelpers.OnAccountDelete(ref oModelInfo, itemToDelete);
						String sProcName = Global.FormSPName(oModelInfo.ModelId, "Account_DeleteByPS");
						qE.RunSP(sProcName, true, new DBParameter[] {
							new DBParameter("itemId", DbType.Int32, itemToDelete),
							new DBParameter("PeriodId", DbType.Int32, lPeriodId),
							new DBParameter("ScenarioId", DbType.Int32, lScenarioId)
						});
						oDs.MoveNext();
					}
					// If any child is still linked to the item, this call enters the child loop
					// again. Otherwise its query comes back empty and it deletes the item.
					DeleteAccount(lModelId, lModuleId, lItemId, lItemType, lPeriodId, lScenarioId);
				}
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, modName, "DeleteAccount");
			}
		} // Delete

		/// <summary>
		/// Returns true when no item in the module uses the trimmed reference. A blank reference
		/// returns true without a query. A null dataset, or a failure whose catch returns normally,
		/// falls through to the final false.
		/// </summary>
		public bool IsReferenceValidInNameSpace(int lModelId, string sReference, int nModuleId)
		{
			_CABMDataSet ds = null;
			string new_PS = "";
			ETables[] names = {ETables.ITEM};
			EProperty[] columnNames = {EProperty.ItemId};

			try
			{
				// A null sReference throws here and is handled by the catch.
				sReference = sReference.Trim();
				if (sReference.Length == 0)
				{
					return true;
				}

				m_queryGen.FormSelectStmt(names, columnNames, lModelId);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, EProperty.ModuleId, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCompareCondition(ETables.ITEM, EProperty.ItemRefnum, CompareOperator.EqualTo);
				m_queryGen.WherePhrase.AddCaseFunctionToWhereColumns("1=1");
				new_PS = m_queryGen.GenerateQuery();

				ds = qE.RunSQLReturnDS(new_PS, true, new DBParameter("ModuleId", DbType.Int32, nModuleId), new DBParameter("RefNum", DbType.String, sReference.Length, sReference));
				ContextUtil.SetComplete();
				if (ds != null)
				{
					if (ds.RecordCount > 0)
					{
						return false;
					}
					return true;
				}
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, modName, "IsReferenceValidInNameSpace");
			}
			finally
			{
				// The dataset is terminated on every path, including the early returns, because
				// this cleanup runs in a finally block.
				if (ds != null)
					ds.Terminate();
			}
			return false;
		}

		/// <summary>
		/// Assembles "SELECT Fields FROM table-or-view", with an optional WHERE and ORDER BY, from
		/// caller text and returns the dataset, or null when the query fails. The view is used only
		/// when ViewName is non-empty and UseTable is false, and either name is passed through
		/// Global.FormTableName for the model.
		/// </summary>
		public _CABMDataSet RunQuery(int lModelId, string TableName, string ViewName, string Fields, string Where, string Order, bool UseTable)
		{
			_CABMDataSet ds = null;
			string sSql;
			
			try {
				sSql = "SELECT " + Fields + " FROM ";
				if (ViewName == "" || UseTable == true)
				{
					sSql = sSql + Global.FormTableName(lModelId, TableName);
				}
				else
				{
					sSql = sSql + Global.FormTableName(lModelId, ViewName);
				}
				if (Where != "")
				{
					sSql = sSql + " WHERE " + Where;
				}
				if (Order != "")
				{
					sSql = sSql + " ORDER BY " + Order;
				}
				
				// Oracle gets the SQL upper-cased outside single-quoted literals, with " AS "
				// removed. Example: SELECT a AS b FROM t WHERE n = 'x AS y' splits on quotes into
				// three parts. Part 0 becomes "SELECT A B FROM T WHERE N = ", while the literal
				// part "x AS y" is kept unchanged.
				if (qE.DBType == EDbType.Oracle)
				{
					string Csub = " AS ";
					string[] parts = sSql.Split('\'');
					for (int k = 0; k < parts.Length; k += 2)
					{
						parts[k] = parts[k].ToUpper().Replace(Csub, " ");
					}
					sSql = String.Join("'", parts);
				}
				ds = qE.RunSQLReturnDS(sSql, true);
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, modName, "RunQuery");
			}
			return ds;
		}

		/// <summary>
		/// Joins the signature elements with " x " into a name bounded by nMaxLen and appends
		/// _&lt;nUniqueNumber&gt; when that number is positive. Each element is cut to the limit
		/// that Locals.PerformAllotmentForCurrentName leaves in nPerDimLimits, and null elements
		/// are written as None.
		/// </summary>
		public string FormatNameFromSignature(Object DimSignatureArray, int nUniqueNumber, int nMaxLen)
		{
			int j;
			int nTotalLength = 0;
			int nMaxTotalLength = 0;
			int nLengthOfSignature = 0;
			int[] nPerDimLengths = new int[0];
			int[] nPerDimLimits = new int[0];
			string sFormattedName = "";
			bool in_start = true;
			System.Array DimSignatures;
			try
			{
				nMaxTotalLength = nMaxLen;
				
				if (nUniqueNumber > 0)
				{
					// Room for the suffix is reserved first: nMaxLen 40 with number 7 leaves 40 -
					// 2 = 38.
					nMaxTotalLength = nMaxLen - ("_".Length + nUniqueNumber.ToString(NumberFormatInfo.InvariantInfo).Length);
				}
				
				DimSignatures = (System.Array) DimSignatureArray;
				nLengthOfSignature = DimSignatures.Length;
				// One separator length is reserved per element, so with 3 elements 38 becomes 38 -
				// 9 = 29.
				nMaxTotalLength = nMaxTotalLength - (nLengthOfSignature * " x ".Length);
				
				// With too little room only the suffix is returned. nMaxLen 10 with number 12
				// leaves 10 - 3 - 6 = 1 for two elements, so "_12" is returned. With number 0 the
				// result is "_0".
				if (nMaxTotalLength <= 0 || nMaxTotalLength <= nLengthOfSignature)
				{
					return "_" + nUniqueNumber.ToString(NumberFormatInfo.InvariantInfo);
				}
				
				nPerDimLengths = (int[]) Global.Resize(nPerDimLengths, nLengthOfSignature);
				nPerDimLimits = (int[]) Global.Resize(nPerDimLimits, nLengthOfSignature);
				int loopCounter;
				string sNameElem;
				for(loopCounter=0; loopCounter<DimSignatures.Length;loopCounter++)
				{
					if(DimSignatures.GetValue(loopCounter)==null)
					{
						sNameElem= "None";
					}
					else
					{
						sNameElem=(string) DimSignatures.GetValue(loopCounter);
					}
					nPerDimLengths.SetValue (sNameElem.Length , loopCounter);
					// The allotment helper gets the running total, the remaining element count and
					// the arrays by reference. The limits it fills in are the cut lengths used by
					// the next loop.
					Locals.PerformAllotmentForCurrentName(ref nMaxTotalLength, (nLengthOfSignature - loopCounter), loopCounter, ref DimSignatures, ref nPerDimLengths, ref nPerDimLimits, ref nTotalLength, " x ");
				}
				
				for(loopCounter=0; loopCounter<DimSignatures.Length;loopCounter++)
				{
					if (in_start)
					{
						in_start = false;
					}
					else
					{
						sFormattedName = sFormattedName + " x ";
					}
					if (DimSignatures.GetValue(loopCounter) == null)
					{
						sFormattedName = sFormattedName + "None";
					}
					else
					{
						string sSigElem;
						sSigElem= (string)DimSignatures.GetValue(loopCounter);
						// Substring throws if an element's limit exceeds its length, so every
						// limit must fit its element.
						sFormattedName =  sFormattedName + sSigElem.Substring(0, nPerDimLimits[loopCounter]);
					}
				}
				if (nUniqueNumber > 0)
				{
					//Attach this at the end of the string
					sFormattedName = sFormattedName + "_" + nUniqueNumber.ToString(NumberFormatInfo.InvariantInfo);
				}
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, modName, "::FormatNameFromSignature()");
			}
			return sFormattedName;
		}

		/// <summary>
		/// Builds "SELECT Fields FROM strFrom", with an optional WHERE, from caller text and runs
		/// it only for a positive model id. Otherwise, or on failure, it returns null.
		/// </summary>
		public _CABMDataSet RunAccountSearchQuery(int lModelId, int nPeriodId, int nScenarioId, string Fields, string strFrom, string Where, bool UseDriverTable, bool UseAttrAssocTabl, bool UseDimMemberView, bool UseDimensionTable)
		{
			_CABMDataSet ds = null;
			string sSql = "";
			
			try
			{
				sSql = "SELECT " + Fields + " FROM ";
				
				sSql = sSql + strFrom;
				if (Where != "")
				{
					sSql = sSql + " WHERE " + Where;
				}
				
				if (lModelId > 0)
				{
					ds = qE.RunSQLReturnDS(sSql, true);
				}
				ContextUtil.SetComplete();
			}
			catch (Exception e)
			{
				ContextUtil.SetAbort();
				Global.CtxRaiseError(e, modName, "::RunAccountSearchQuery()");
			}
			return ds;
		}
		#endregion

		/// <summary>
		/// The COM+ construction, activation and deactivation hooks do nothing, so state set in the
		/// constructor carries across activations.
		/// </summary>
		protected override void Construct(string constructionString)
		{
		}
		protected override void Activate()
		{
		}
		protected override void Deactivate()
		{
		}
		/// <summary>
		/// Returning true lets COM+ put the instance back in a pool when pooling is configured.
		/// With just-in-time activation, the object is deactivated after a method that calls
		/// SetComplete or SetAbort returns.
		/// </summary>
		protected override bool CanBePooled()
		{
			return true;
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
