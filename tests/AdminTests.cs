/*
 * Checks the user, role and model-rights managers against the shared admin database, setting up
 * with direct inserts where a manager offers no add method for that row. Admin runs that SQL and
 * returns the new row id. Col turns a result column into strings so that whole sequences can be
 * compared. Sid makes every user and name unique, so rows left by earlier runs never collide, and
 * asserts that scan whole tables use Contains or a filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using garretra.abcm.Datatier.BTDBInterfaces.db_Admin;
using garretra.abcm.Datatier.DAL;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	/// <summary>Users, operational and organisation roles and model access rights, on the admin database.</summary>
	public class AdminTests
	{
		private readonly QueryExecutor qE = QueryExecutor.Instance;

		/// <summary>
		/// Each value becomes a positional parameter, String for a string and Int32 for anything
		/// else, filling the ? marks in order. The appended SELECT LAST_INSERT_ID() makes an INSERT
		/// return its new auto id; callers ignore the result of an UPDATE. The model tests pass
		/// true in the flag's place.
		/// </summary>
		private int Admin(string sql, params object[] values)
		{
			DBParameter[] p = Array.ConvertAll(values, v => new DBParameter("p", v is string ? DbType.String : DbType.Int32, v));
			return Convert.ToInt32(qE.RunSQLReturnObject(sql + "; SELECT LAST_INSERT_ID()", false, p));
		}

		/// <summary>
		/// Rows keep the data set's order, so sequence asserts depend on the query's ordering; a
		/// NULL becomes an empty string through Convert.ToString.
		/// </summary>
		private static List<string> Col(_CABMDataSet ds, string column)
		{
			List<string> list = new List<string>();
			foreach (DataRow row in ds.Dataset.Tables[0].Rows)
				list.Add(Convert.ToString(row[column]));
			return list;
		}

		/// <summary>
		/// A fixed prefix plus a GUID in the N format, 32 hex digits, so every call differs.
		/// </summary>
		private static string Sid()
		{
			return "S-1-5-21-" + Guid.NewGuid().ToString("N");
		}

		[Fact]
		public void AddsAUserForASidAndFindsItAgain()
		{
			cUserManager users = new cUserManager();
			string sid = Sid();
			int id = users.AddUser(sid);
			Assert.True(id > 0);
			// Adding the same SID again returns the first id instead of making a second user, and
			// an unknown SID looks up as 0.
			Assert.Equal(id, users.AddUser(sid));
			Assert.Equal(id, users.GetUserIdFromSID(sid));
			Assert.Equal(0, users.GetUserIdFromSID(Sid()));
			Assert.Equal(new[] { sid }, Col(users.GetUserSIDFromId(id), "NTSid"));
			Assert.Contains(id.ToString(), Col(users.GetUsers(), "UserId"));
			Assert.False(users.IsAdmin(id));
			// No manager call sets the admin flag, so it is written directly.
			Admin("UPDATE Users SET IsAdmin = 1 WHERE Id = ?", id);
			Assert.True(users.IsAdmin(id));
		}

		[Fact]
		public void OperationalRoleMembership()
		{
			cUserManager users = new cUserManager();
			cOpRoleManager roles = new cOpRoleManager();
			// Operational roles are inserted directly; the asserts expect roles and users listed
			// in the order they were created, modeler before viewer and u1 before u2.
			int modeler = Admin("INSERT INTO OpRole (Name) VALUES (?)", "Modelers " + Sid());
			int viewer = Admin("INSERT INTO OpRole (Name) VALUES (?)", "Viewers " + Sid());
			int u1 = users.AddUser(Sid()), u2 = users.AddUser(Sid());
			Assert.Contains(modeler.ToString(), Col(roles.GetOperationalRoles(), "Id"));

			roles.AddUserToOpRole(viewer, u1);
			roles.AddUserToOpRole(viewer, u2);
			roles.AddUserToOpRole(modeler, u1);
			Assert.Equal(new[] { modeler.ToString(), viewer.ToString() }, Col(users.GetOperationalRolesForUser(u1), "OpRoleId"));
			Assert.Equal(new[] { u1.ToString(), u2.ToString() }, Col(roles.GetUsersForOperationalRole(viewer), "UserId"));

			roles.RemoveUserFromOpRole(modeler, u1);
			Assert.Equal(new[] { viewer.ToString() }, Col(users.GetOperationalRolesForUser(u1), "OpRoleId"));
			// RemoveAllUserOpRoles reports true and takes u2 out of every role, leaving u1 as
			// viewer's only member.
			Assert.True(users.RemoveAllUserOpRoles(u2));
			Assert.Equal(new[] { u1.ToString() }, Col(roles.GetUsersForOperationalRole(viewer), "UserId"));
			roles.RemoveAllUsersFromOpRole(viewer);
			Assert.Empty(Col(roles.GetUsersForOperationalRole(viewer), "UserId"));
		}

		[Fact]
		public void OrganisationRolesAndTheirUsers()
		{
			cUserManager users = new cUserManager();
			cOrgRoleManager roles = new cOrgRoleManager();
			string name = "Finance " + Sid();
			int role = roles.AddOrgRole(name);
			Assert.True(role > 0);
			// The upper-cased copy of an existing name is refused with -1, so role names clash
			// regardless of case.
			Assert.Equal(-1, roles.AddOrgRole(name.ToUpperInvariant()));
			int other = roles.AddOrgRole(name + " 2");
			// Ids grow with each add.
			Assert.True(other > role);
			roles.RenameOrgRole(other, name + " B");
			Assert.Contains(name + " B", Col(roles.GetOrganizationRoles(), "Name"));

			int u1 = users.AddUser(Sid()), u2 = users.AddUser(Sid());
			roles.AddUserToOrgRole(role, u1);
			roles.AddUserToOrgRole(role, u2);
			roles.AddUserToOrgRole(other, u1);
			Assert.Equal(new[] { u1.ToString(), u2.ToString() }, Col(roles.GetUsersForOrganizationRole(role), "UserId"));
			Assert.Equal(new[] { role.ToString(), other.ToString() }, Col(users.GetOrganizationRolesForUser(u1), "OrgRoleId"));

			roles.RemoveUserFromOrgRole(role, u2);
			Assert.Equal(new[] { u1.ToString() }, Col(roles.GetUsersForOrganizationRole(role), "UserId"));
			roles.RemoveAllUsersFromOrgRole(role);
			Assert.Empty(Col(roles.GetUsersForOrganizationRole(role), "UserId"));
			Assert.True(users.RemoveAllUserOrgRoles(u1));
			Assert.Empty(Col(users.GetOrganizationRolesForUser(u1), "OrgRoleId"));

			roles.DeleteOrgRole(other);
			Assert.DoesNotContain(other.ToString(), Col(roles.GetOrganizationRoles(), "Id"));
		}

		[Fact]
		public void DeletingAUserRemovesItsRoleMemberships()
		{
			cUserManager users = new cUserManager();
			int u = users.AddUser(Sid());
			int role = new cOrgRoleManager().AddOrgRole("Sales " + Sid());
			int op = Admin("INSERT INTO OpRole (Name) VALUES (?)", "Modelers " + Sid());
			new cOrgRoleManager().AddUserToOrgRole(role, u);
			new cOpRoleManager().AddUserToOpRole(op, u);

			// Deleting the user also removes it from both kinds of role, as the empty member lists
			// show.
			Assert.True(users.DeleteUser(u));
			Assert.Empty(Col(users.GetUserSIDFromId(u), "NTSid"));
			Assert.Empty(Col(new cOrgRoleManager().GetUsersForOrganizationRole(role), "UserId"));
			Assert.Empty(Col(new cOpRoleManager().GetUsersForOperationalRole(op), "UserId"));
		}

		[Fact]
		public void LicencesComeOnlyFromTheLicenceRows()
		{
			cUserManager users = new cUserManager();
			int u = users.AddUser(Sid()), none = users.AddUser(Sid());
			const string ePart = "{C992D441-98BA-44c9-9B51-6D7390A0F5BC}", other = "{00000000-0000-0000-0000-000000000001}";
			// Two licence rows in one insert, with the four values filling the ? marks in order.
			Admin("INSERT INTO UserLicense (UserId, ProductGUID) VALUES (?, ?), (?, ?)", u, ePart, u, other);

			Assert.Equal(new[] { ePart, other }, Col(users.GetLicenseForUser(u), "ProductGUID"));
			Assert.Equal(new[] { other }, Col(users.GetLicenseForUserByProduct(u, other), "ProductGUID"));
			// A user with no licence rows gets an empty list from both lookups.
			Assert.Empty(Col(users.GetLicenseForUser(none), "ProductGUID"));
			Assert.Empty(Col(users.GetLicenseForUserByProduct(none, ePart), "ProductGUID"));
		}

		[Fact]
		public void OrgRoleRightsOnModelsAreSetAndRead()
		{
			cModelManager models = new cModelManager();
			int m1 = Admin("INSERT INTO Model (Name, Type) VALUES (?, 1)", "Costs " + Sid());
			int m2 = Admin("INSERT INTO Model (Name, Type) VALUES (?, 2)", "Process " + Sid());
			int role = new cOrgRoleManager().AddOrgRole("Controllers " + Sid());
			models.UpdateOrgRoleModelRights(m1, role, 3);
			models.UpdateOrgRoleModelRights(m2, role, 1);
			// Setting rights again overwrites them: m2 goes to 1 and then 0 and keeps a row with
			// 0, yet only m1 counts as accessible.
			models.UpdateOrgRoleModelRights(m2, role, 0);

			Assert.Equal(new[] { "0" }, Col(models.GetOrgRoleModelRights(m2, role), "Rights"));
			Assert.Equal(new[] { m1.ToString() }, Col(models.GetAccessibleModelsByOrgRole(role), "ModelId"));
		}

		[Fact]
		public void UsersRightsOnModelsComeFromTheirOrgRoles()
		{
			cModelManager models = new cModelManager();
			cOrgRoleManager roles = new cOrgRoleManager();
			cUserManager users = new cUserManager();
			string name1 = "Costs " + Sid(), name2 = "Process " + Sid();
			int m1 = Admin("INSERT INTO Model (Name, Type) VALUES (?, 1)", name1);
			int m2 = Admin("INSERT INTO Model (Name, Type) VALUES (?, 2)", name2);
			// a model of another model database is left out
			int m3 = Admin("INSERT INTO Model (Name, Type, DatabaseId) VALUES ('Elsewhere', 1, " +
				Admin("INSERT INTO ModelDatabase (Name) VALUES (?)", "other" + Sid()) + ")");
			int r1 = roles.AddOrgRole("Controllers " + Sid()), r2 = roles.AddOrgRole("Analysts " + Sid());
			int u = users.AddUser(Sid()), v = users.AddUser(Sid());
			roles.AddUserToOrgRole(r1, u);
			roles.AddUserToOrgRole(r2, u);
			roles.AddUserToOrgRole(r2, v);
			models.UpdateOrgRoleModelRights(m1, r1, 3);
			models.UpdateOrgRoleModelRights(m1, r2, 1);
			models.UpdateOrgRoleModelRights(m2, r2, 2);
			models.UpdateOrgRoleModelRights(m3, r1, 2);

			Assert.Equal(Environment.GetEnvironmentVariable("BTDB_MODEL_DB"), models.GetModelDbName());
			// u reaches m1 through both roles yet appears once; v comes in through r2.
			Assert.Equal(new[] { u.ToString(), v.ToString() }, Col(models.GetModelUsers(m1), "UserId"));
			// Two rights rows for m1, 3 and 1, the values r1 and r2 hold on it.
			Assert.Equal(new[] { "3", "1" }, Col(models.GetModelUserRightsByModel(m1), "Rights"));
			// m3 is missing from u's list because it belongs to the other model database, even
			// though r1 holds rights 2 on it.
			Assert.Equal(new[] { m1.ToString(), m2.ToString() }, Col(models.GetModelUserRightsByUser(u), "ModelId"));
			Assert.Equal(new[] { "3", "2" }, Col(models.GetModelUserRightsByUser(u), "Rights"));
			Assert.Contains(name2, Col(models.GetModelUserRights(), "ModelName"));
			// Other tests' users may hold type 2 rights too, so the list is filtered down to this
			// test's two users.
			Assert.Equal(new[] { u.ToString(), v.ToString() }, Col(models.GetModelUserRightsByType(2), "UserId").FindAll(id => id == u.ToString() || id == v.ToString()));
			Assert.Equal(new[] { "1" }, Col(models.GetModelUserRightsByUserAndType(v, 1), "Rights"));

			// of every model database; the ePart product sees the process models only
			_CABMDataSet all = models.GetRightsForModelsByUser(u, "{00000000-0000-0000-0000-000000000001}");
			// Here m3 does appear, and every row is for u.
			Assert.Equal(new[] { m1.ToString(), m2.ToString(), m3.ToString() }, Col(all, "ModelId"));
			Assert.Equal(new[] { name1, name2, "Elsewhere" }, Col(all, "Name"));
			Assert.Equal(new[] { u.ToString(), u.ToString(), u.ToString() }, Col(all, "UserId"));
			Assert.Equal(new[] { name2 }, Col(models.GetRightsForModelsByUser(u, "{C992D441-98BA-44c9-9B51-6D7390A0F5BC}"), "Name"));
		}
	}
}
