/*
 * Drives the attribute layer on a real model database. Each of the first five tests creates its
 * own model (700..704) with NewModel, writes through up, and checks the result through rd or with
 * direct SQL through Scalar. Col and Ids rewind a result set before walking it, so one set can be
 * read more than once. Property changes go in as the XML list that Props builds, keyed by
 * EProperty numbers. The last test writes its own rows into the shared property tables and filters
 * its reads to ids 701..709.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ABCTYPESLib;
using garretra.abcm.Datatier.BTDBInterfaces.db_IOros;
using garretra.abcm.Datatier.BTDBInterfaces.db_Property;
using garretra.abcm.Datatier.BTDBInterfaces.DDLQueries;
using garretra.abcm.Datatier.DAL;
using garretra.abcm.Datatier.QG;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>Attributes, their associations and values, and property metadata, on models 700..709.</summary>
	public class AttributesTests
	{
		/// <summary>
		/// P serves as the period id and S as the scenario id in every (m, P, S) call; S2 is a
		/// second scenario under the same period, used to show that values and formulas are kept
		/// per scenario.
		/// </summary>
		private const int P = 7001, S = 7001, S2 = 7002;	// ids no period or scenario of other tests takes
		/// <summary>
		/// The NumericValue the tests read back instead of the value given, wherever the attribute
		/// has a formula in that period and scenario; the asserts compare this exact double.
		/// </summary>
		private const double CalcRequired = 1.46875E-128;
		private readonly QueryExecutor qE = QueryExecutor.Instance;
		/// <summary>
		/// Every add, update and delete in the tests goes through this instance.
		/// </summary>
		private readonly cAttributeUpdate up = new cAttributeUpdate();
		/// <summary>
		/// Reads that check those writes, apart from the direct SQL sent through Scalar.
		/// </summary>
		private readonly cAttribute rd = new cAttribute();

		/// <summary>
		/// Creates the model's tables with cDDLQueries and hands the id back, so a test names its
		/// model once; the tables then carry the id, as in M700_Attribute. Each test uses its own
		/// id, so no two tests touch the same tables.
		/// </summary>
		private static int NewModel(int id)
		{
			new cDDLQueries().CreateModelInModelDatabase(id);
			return id;
		}

		/// <summary>
		/// Rewinds with MoveFirst before walking, so a set that was already read, or left on a
		/// later row, is read again from the start; for example, top is read once for Id and again
		/// for NumChildren. Values keep the type the set gives them.
		/// </summary>
		private static List<object> Col(_CABMDataSet ds, string name)
		{
			List<object> values = new List<object>();
			for (ds.MoveFirst(); ds.Read(); ds.MoveNext())
				values.Add(ds.GetCollect(name));
			return values;
		}

		/// <summary>
		/// Convert.ToInt32 accepts any numeric column, so counts and ids compare as int whatever
		/// integer or decimal type the database returned.
		/// </summary>
		private static List<int> Ids(_CABMDataSet ds, string name = "Id")
		{
			return Col(ds, name).Select(v => Convert.ToInt32(v)).ToList();
		}

		// <Prop PropId=".." Value=".."/> list; the shipped property column map gives the columns
		private static string Props(params object[] idValues)
		{
			string xml = "<Props>";
			// Arguments come in id, value pairs. The even ones are unboxed to int, so EProperty
			// members give their numbers, and the odd ones are written as text:
			// Props(EProperty.NAME, "Area") yields one Prop element with NAME's number and
			// Value="Area". An odd count throws on idValues[i + 1].
			for (int i = 0; i < idValues.Length; i += 2)
				xml += "<Prop PropId=\"" + (int) idValues[i] + "\" Value=\"" + idValues[i + 1] + "\"/>";
			return xml + "</Props>";
		}

		/// <summary>
		/// Runs the SQL on the model database (true) and returns the first value. Every value
		/// becomes a parameter named p; this works because the ? markers bind by position, as
		/// DalTests shows, so values must come in the order of the markers.
		/// </summary>
		private object Scalar(string sql, params object[] values)
		{
			return qE.RunSQLReturnObject(sql, true, values.Select(v => new DBParameter("p", DbType.Object, v)).ToArray());
		}

		[Fact]
		public void AttributeTreeReadsBackAsAdded()
		{
			int m = NewModel(700);
			// Attributes 4 and 5 are roots (parent 0), and 6 and 7 sit under 5. The third argument
			// is the type code, which GetAttributeNameById later gives back (3 for attribute 7).
			up.AddValueTextAttribute(m, 4, 5, "Note", "N1", 0, "");
			up.AddAttributeCenter(m, 5, 1, "Centre", "C1", 0);
			up.AddTagAttribute(m, 6, 2, "Tag", "T1", 5);
			up.AddValueNumericAttribute(m, 7, 3, "Price", "P1", 5, "EUR", 0);

			// Compared unsorted, so the order 5, 6, 7, 4 is pinned and not only the members; the
			// root and child checks below that sort first pin only membership.
			Assert.Equal(new[] { 5, 6, 7, 4 }, Ids(rd.GetAllAttributeDefs(m)));
			Assert.Equal(new[] { 4, 5 }, Ids(rd.GetRoot(m)).OrderBy(i => i));
			Assert.Equal(new[] { 5, 4 }, Ids(rd.GetRootChildren(m)));
			Assert.Equal(new[] { 6, 7 }, Ids(rd.GetChildren(m, 5, 1)).OrderBy(i => i));
			int type = 0;
			// type is filled through ref with the type code the attribute was added with.
			Assert.Equal("Price", rd.GetAttributeNameById(m, 7, ref type));
			Assert.Equal(3, type);
			Assert.Equal("EUR", Scalar("SELECT Measure FROM M700_Attribute WHERE Id = ?", 7));
			// Changing the measure property through the list changes the Measure column from EUR
			// to USD.
			string xml = Props(EProperty.NumericAttribProp_Measure, "USD");
			up.UpdateValueNumericAttribute(m, 7, 0, ref xml);
			Assert.Equal("USD", Scalar("SELECT Measure FROM M700_Attribute WHERE Id = ?", 7));
		}

		[Fact]
		public void AttributesUpdateFromPropertyListsAndDeleteWithWhatIsBelow()
		{
			int m = NewModel(701);
			// Tree: centre 1 holds bool 2 and centre 3, centre 3 holds formula 4, and text
			// attribute 5 is a second root outside it.
			up.AddAttributeCenter(m, 1, 1, "Centre", "C1", 0);
			up.AddValueBoolAttribute(m, 2, 4, "Flag", "B1", 1, true);
			up.AddAttributeCenter(m, 3, 1, "Sub", "C2", 1);
			up.AddValueFormulaAttribute(m, 4, 6, "F", "F1", 3, "a+b", "0");
			up.AddValueTextAttribute(m, 5, 5, "Kept", "K1", 0, "");
			// Ties attribute 4, two levels under 1, to item 100, so the later delete of 1 can be
			// seen to remove the associations of what lay below it too.
			up.AddAttributeAssociationAndStringValue(m, 1, P, S, 4, 6, 100, 1, "x");

			string xml = Props(EProperty.NAME, "Renamed");
			// A NAME property in the list renames the bool attribute.
			up.UpdateValueBoolAttribute(m, 2, 1, ref xml);
			int type = 0;
			Assert.Equal("Renamed", rd.GetAttributeNameById(m, 2, ref type));

			// Deleting 2 leaves its sibling 3 under 1.
			up.DeleteValueBoolAttribute(m, 2);
			Assert.Equal(new[] { 3 }, Ids(rd.GetChildren(m, 1, 1)));
			// Deleting centre 1 removes 3 and 4 beneath it; only root 5 is left, and item 100 has
			// no attribute values left in P, S.
			up.DeleteAttributeCenter(m, 1);
			Assert.Equal(new[] { 5 }, Ids(rd.GetAllAttributeDefs(m)));
			Assert.Equal(0, rd.GetAllAttributes(m, P, S, 100).RecordCount);
		}

		[Fact]
		public void DimensionAttributesWithMembersAndItemAssociations()
		{
			int m = NewModel(702);
			// AddDimAttribute returns the id it was given, 7. Members 71 and 72 hang off the
			// dimension root (parent 0) and 73 hangs under 71; the last argument is the dimension.
			Assert.Equal(7, up.AddDimAttribute(m, 7, 0, "Region", "R", 0));
			up.AddDimAttributeMember(m, 71, 0, "North", "N", 0, 7);
			up.AddDimAttributeMember(m, 72, 0, "South", "S", 0, 7);
			up.AddDimAttributeMember(m, 73, 0, "Oslo", "O", 71, 7);
			Assert.Contains(7, Ids(rd.GetAllDimensionsIDs(m)));
			Assert.Equal(new[] { 71, 72 }, Ids(rd.GetDimAttributeChildren(m, 0, 0, 7)).OrderBy(i => i));

			// the member children query filters by its parent and dimension and counts grandchildren
			_CABMDataSet top = rd.GetDimAttributeMemberChildren(m, 0, 0, 7);
			Assert.Equal(new[] { 71, 72 }, Ids(top));
			// NumChildren is 1 for 71, which holds 73, and 0 for 72; Ids converts the count
			// whatever integer type it arrives as.
			Assert.Equal(new[] { 1, 0 }, Ids(top, "NumChildren"));
			Assert.Equal(new[] { 73 }, Ids(rd.GetDimAttributeMemberChildren(m, 71, 0, 7)));
			// The same parent under dimension 8 gives nothing, so the dimension filter applies.
			Assert.Equal(0, rd.GetDimAttributeMemberChildren(m, 71, 0, 8).RecordCount);

			string xml = Props(EProperty.NAME, "Bergen");
			up.UpdateDimAttributeMember(m, 73, 0, ref xml);
			Assert.Equal(new object[] { "Bergen" }, Col(rd.GetDimAttributeMemberChildren(m, 71, 0, 7), "Name"));
			xml = Props(EProperty.NAME, "Area");
			up.UpdateDimAttribute(m, 7, 0, 7, ref xml);
			Assert.Equal("Area", Scalar("SELECT Name FROM M702_Dimension WHERE Id = ?", 7));

			// Items 500 and 501 are tied to members 73 and 72 of dimension 7 in P, S.
			up.AddDimAttributeMemberAssociation(m, 0, P, S, 7, 73, 500, 1);
			up.AddDimAttributeMemberAssociation(m, 0, P, S, 7, 72, 501, 1);
			// With 5 and member 0, both items come back; with the UOM entity type and member 73,
			// only the item tied to 73 comes back.
			Assert.Equal(new[] { 500, 501 }, Ids(rd.GetAllItemsForDimAttribute(m, P, S, 5, 7, 0)).OrderBy(i => i));
			Assert.Equal(new[] { 500 }, Ids(rd.GetAllItemsForDimAttribute(m, P, S,
				(int) ABC_ENTITY_TYPE.ABC_ET_DIMENSION_ATTRIBUTE_UOM, 7, 73)));
			// Removing item 500's association leaves only 501.
			up.DeleteDimAttributeMemberAssociation(m, P, S, 7, 500, 1);
			Assert.Equal(new[] { 501 }, Ids(rd.GetAllItemsForDimAttribute(m, P, S, 5, 7, 0)));

			// Deleting 71 leaves 72 as the only child of the root.
			up.DeleteDimAttributeMember(m, 71, 0, 7);
			Assert.Equal(new[] { 72 }, Ids(rd.GetDimAttributeChildren(m, 0, 0, 7)));
			up.DeleteDimAttribute(m, 7, 0, 7);
			Assert.DoesNotContain(7, Ids(rd.GetAllDimensionsIDs(m)));
		}

		[Fact]
		public void AssociationsCarryValuesPerPeriodScenario()
		{
			int m = NewModel(703);
			// Members 30 and 31 are the items of dimension 9; attribute 1 is text and attribute 2
			// is numeric.
			up.AddDimAttribute(m, 9, 0, "Items", "I", 0);
			up.AddDimAttributeMember(m, 30, 0, "Item30", "I30", 0, 9);
			up.AddDimAttributeMember(m, 31, 0, "Item31", "I31", 0, 9);
			up.AddValueTextAttribute(m, 1, 5, "Note", "N", 0, "");
			up.AddValueNumericAttribute(m, 2, 7, "Qty", "Q", 0, "kg", 0);
			// In S, item 30 gets "hello" for attribute 1 and 2.5 for attribute 2, and item 31 gets
			// a link to 2 with no value; in S2, item 30 gets a separate 8 for attribute 2.
			up.AddAttributeAssociationAndStringValue(m, 1, P, S, 1, 5, 30, 9, "hello");
			up.AddAttributeAssociationAndNumericValue(m, 2, P, S, 2, 7, 30, 9, 2.5);
			up.AddAttributeAssociation(m, 3, P, S, 2, 7, 31, 9);
			up.AddAttributeAssociationAndNumericValue(m, 4, P, S2, 2, 7, 30, 9, 8);

			// These updates are keyed by period, scenario, attribute and item, so the S2 value 8
			// stays as it was, as the S2 check shows.
			up.UpdateAttributeAssociationStringValue(m, P, S, 1, 30, "bye");
			up.UpdateAttributeAssociationNumericValue(m, P, S, 2, 30, 4.5);
			Assert.Equal("bye", Scalar("SELECT StringValue FROM M703_AttributeAssociation WHERE Id = ?", 1));
			_CABMDataSet values = rd.GetAllAttributes(m, P, S, 30);
			Assert.Equal(new[] { 1, 2 }, Ids(values, "AttributeId").OrderBy(i => i));
			Assert.Contains(4.5, Col(values, "NumericValue"));
			Assert.Equal(new object[] { 8.0 }, Col(rd.GetAllAttributes(m, P, S2, 30), "NumericValue"));
			// Both items linked to attribute 2 in S come back, 31 included although its link has
			// no value.
			Assert.Equal(new object[] { "Item30", "Item31" }, Col(rd.GetAllItems(m, P, S, 2), "Name").OrderBy(n => n));

			// Removes only attribute 2's link on item 30, leaving attribute 1.
			up.DeleteAttributeAssociation(m, P, S, 2, 0, 30, 0);
			Assert.Equal(new[] { 1 }, Ids(rd.GetAllAttributes(m, P, S, 30), "AttributeId"));
			// Clears item 30 in S; its S2 row stays, so this delete works per period and scenario.
			up.DeleteAllAssociations(m, P, S, 30, 9);
			Assert.Equal(0, rd.GetAllAttributes(m, P, S, 30).RecordCount);
			Assert.Equal(1, rd.GetAllAttributes(m, P, S2, 30).RecordCount);
		}

		[Fact]
		public void CalculatedNumericValuesWaitForTheCalculationWhereTheAttributeHasAFormula()
		{
			int m = NewModel(704);
			const int calculated = (int) ENAttribType.ENAttrib_Value_Numeric_Calculated;
			cPeriodScenarioUpdate ps = new cPeriodScenarioUpdate();
			ps.AddPeriodScenario(m, P, S, 1, 1, 0, "");
			ps.AddPeriodScenario(m, P, S2, 1, 1, 0, "");
			up.AddValueNumericAttribute(m, 1, calculated, "Cost", "C", 0, "EUR", 0);
			// S gets the default "0" and the formula "a*b"; S2 gets neither, so at first only S
			// has a formula.
			up.AddPeriodicNumericAttribute(m, 1, calculated, P, S, "0", "a*b");
			up.AddPeriodicNumericAttribute(m, 1, calculated, P, S2, null, null);
			// Only the S row comes back for P, S, while the unfiltered read shows both rows.
			Assert.Equal(new[] { S }, Ids(rd.GetPeriodicAttributes(m, P, S), "ScenarioId"));
			Assert.Equal(2, rd.GetAllPeriodicAttributes(m).RecordCount);

			// The same 2.5 is given in both scenarios. In S, which has a formula, it reads back as
			// CalcRequired and CalcStatus becomes NEEDSUPDATE; in S2 it is kept and the status
			// stays 0.
			up.AddAttributeAssociationAndNumericValue(m, 1, P, S, 1, calculated, 30, 9, 2.5);
			up.AddAttributeAssociationAndNumericValue(m, 2, P, S2, 1, calculated, 30, 9, 2.5);
			Assert.Equal(new object[] { CalcRequired }, Col(rd.GetAllAttributes(m, P, S, 30), "NumericValue"));
			Assert.Equal(new object[] { 2.5 }, Col(rd.GetAllAttributes(m, P, S2, 30), "NumericValue"));
			// CalcStatus lives in the PeriodScenario table that all models share, so the model id
			// is one of the three positional values.
			string status = "SELECT CalcStatus FROM PeriodScenario WHERE ModelId = ? AND PeriodId = ? AND ScenarioId = ?";
			Assert.Equal((int) ECalculateStatus.ECALCSTATUS_NEEDSUPDATE, Scalar(status, m, P, S));
			Assert.Equal(0, Scalar(status, m, P, S2));

			// a formula given in S2 turns its values there into calculated ones
			string xml = Props(EProperty.DFRMLAFORMULA, "x+1", EProperty.NumericAttribProp_DefaultValue, "5");
			// The same list also sets the default value, which is stored as the string "5".
			up.UpdatePeriodicNumericAttribute(m, 1, calculated, P, S2, ref xml);
			Assert.Equal(new object[] { CalcRequired }, Col(rd.GetAllAttributes(m, P, S2, 30), "NumericValue"));
			Assert.Equal((int) ECalculateStatus.ECALCSTATUS_NEEDSUPDATE, Scalar(status, m, P, S2));
			Assert.Equal("5", Scalar("SELECT DefaultValue FROM M704_NumericAttribute WHERE ScenarioId = ?", S2));
			// A value added after the formula exists is replaced at once too: 7 reads back as
			// CalcRequired.
			up.AddAttributeAssociationAndNumericValue(m, 3, P, S2, 1, calculated, 31, 9, 7);
			Assert.Equal(new object[] { CalcRequired }, Col(rd.GetAllAttributes(m, P, S2, 31), "NumericValue"));
		}

		[Fact]
		public void PropertyMetadataReadsCategoriesPropertiesAndTheirItemTypes()
		{
			string categories = SchemaMap.TableName(ETables.ePropertyCategories), props = SchemaMap.TableName(ETables.ePropertyCategory),
				itemProps = SchemaMap.TableName(ETables.eProperty), catProps = SchemaMap.TableName(ETables.ePropertyCategoryProperty);
			// Data: category 700; properties 701 and 703 are private, 702 and 6 are public.
			// Relations: 701 is visible and enabled for types 3 and 4, 702 is enabled but hidden
			// for type 13, 703 is visible but disabled for type 2, and 6 is set for type 3.
			// Category 700 holds property 6, and category 6 holds 701 and 702.
			qE.RunSQL("INSERT INTO " + categories + " (Id, Name, Description, DisplayOrder) VALUES (700, 'Costs', 'd', 1)", true);
			qE.RunSQL("INSERT INTO " + props + " (Id, DataType, DisplayName, IsPublic) VALUES " +
				"(701, 1, 'Alpha', 0), (702, 2, 'Beta', 1), (703, 1, 'Gamma', 0), (6, 1, 'Six', 1)", true);
			qE.RunSQL("INSERT INTO " + itemProps + " (ItemTypeId, PropertyId, IsVisible, IsEnabled) VALUES " +
				"(3, 701, 1, 1), (13, 702, 0, 1), (2, 703, 1, 0), (4, 701, 1, 1), (3, 6, 1, 1)", true);
			qE.RunSQL("INSERT INTO " + catProps + " (PropertyCategoryId, PropertyId) VALUES (700, 6), (6, 701), (6, 702)", true);
			Property p = new Property();
			// Keeps only ids 701..709, so other rows in these shared tables, property 6 among
			// them, do not change the counts.
			Func<_CABMDataSet, string, int[]> mine = (ds, col) => Ids(ds, col).Where(i => i > 700 && i < 710).ToArray();

			_CABMDataSet cats = p.GetAllCategories();
			Assert.Contains("Costs", Col(cats, "ItemName"));
			Assert.Contains(700, Ids(cats, "ItemId"));
			// public properties enabled for an item type
			Assert.Equal(new[] { 702 }, mine(p.GetAllProperties(-1), "Id"));
			// 701 is the only one of these with visible and enabled relations; 702's relation is
			// hidden and 703's is disabled.
			Assert.Equal(new[] { 701 }, mine(p.GetAllVisibleProperties(-1), "Id"));
			// One row per enabled relation: 701 twice, for types 3 and 4, and 702 once; 703, whose
			// relation is disabled, is absent.
			Assert.Equal(new[] { 701, 701, 702 }, mine(p.GetItemPropertyRelation(-1), "PropertyId").OrderBy(i => i));
			// item types 3, 13 and 2 only
			Assert.Equal(new[] { 701, 702 }, mine(p.GetAccountPropertiesForSearch(-1), "PropertyId").OrderBy(i => i));
			// the relations of category 6 whose property is public and enabled for an item type
			_CABMDataSet relations = p.GetAllCategoryPropertyRelations(-1);
			// The whole set is the single row (6, 702): 701 under category 6 is private, and
			// category 700's row for property 6 is not returned.
			Assert.Equal(new[] { 6 }, Ids(relations, "PropertyCategoryId"));
			Assert.Equal(new[] { 702 }, Ids(relations, "PropertyId"));
		}
	}
}
