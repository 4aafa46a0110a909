/*
 * Exercises AdminDAL's lookup tables (currencies, people and organisations, income and expense
 * categories) and its two logs. Each table follows the same pattern. Add or edit returns 1 on
 * success and -2 (or "-2") on a name clash, and sort numbers order the lists. A row still used by
 * an account, record or plan cannot be deleted, but it can be united into another row, which moves
 * every reference over. The schema seeds a default currency and a person row that the lists start
 * with.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class AdminTests : DbTest
    {
        /// <summary>
        /// Reads one column as strings in the view's order, so list order can be compared.
        /// </summary>
        static string[] Column(DataView dv, string name)
        {
            return dv.Cast<DataRowView>().Select(r => r[name].ToString()).ToArray();
        }

        [Fact]
        public void Currencies()
        {
            Assert.Equal(1, AdminDAL.moneyTypeAdd("Dollar", "USD", 7.1m));
            // Name and abbreviation clashes are told apart as -2 and -3, and both ignore case.
            Assert.Equal(-2, AdminDAL.moneyTypeAdd("DOLLAR", "XXX", 1));
            Assert.Equal(-3, AdminDAL.moneyTypeAdd("Other", "usd", 1));
            // monetTypeEdit takes the old name, new name, old abbreviation, new abbreviation and
            // rate, and checks the new values against the other rows. Taking the default
            // currency's name therefore gives -2, and taking its abbreviation "CNY" gives -3.
            Assert.Equal(1, AdminDAL.monetTypeEdit("Dollar", "US Dollar", "USD", "US$", 7.2m));
            Assert.Equal(-2, AdminDAL.monetTypeEdit("US Dollar", "人民币", "US$", "US$", 1));
            Assert.Equal(-3, AdminDAL.monetTypeEdit("US Dollar", "US Dollar", "US$", "CNY", 1));
            Assert.True(AdminDAL.moneyRateEdit("US Dollar", 7.3m));
            MoneyTypeInfo m = AdminDAL.moneyTypeGetByName("US Dollar");
            Assert.Equal("US$", m.Ab);
            Assert.Equal(7.3m, m.Rate);
            Assert.False(m.IsDef);
            Assert.True(AdminDAL.moneyTypeGetByName("人民币").IsDef);
            Assert.Null(AdminDAL.moneyTypeGetByName("none"));
            // The seeded default currency lists first until moneySortSet gives it sort number 3
            // against US Dollar's 2.
            Assert.Equal(new[] { "人民币", "US Dollar" }, Column(AdminDAL.monetTypeGetAll(), "moneyName"));
            Assert.True(AdminDAL.moneySortSet("人民币", "3", "US Dollar", "2"));
            Assert.Equal(new[] { "US Dollar", "人民币" }, Column(AdminDAL.monetTypeGetAll(), "moneyName"));
            Assert.True(AdminDAL.isHaveMoneyName("US Dollar") && AdminDAL.isHaveMoneyAb("US$") && !AdminDAL.isHaveMoneyAb("USD"));

            NewAcc("Cash");
            // Opening an account in the default currency marks that currency as used, so it cannot
            // be deleted.
            Assert.True(AdminDAL.isUseredMoneyType("人民币"));
            Assert.Equal(-2, AdminDAL.moneyTypeDelByName("人民币"));
            Assert.Equal(1, AdminDAL.moneyTypeDelByName("US Dollar"));
            Assert.False(AdminDAL.isHaveMoneyName("US Dollar"));
        }

        [Fact]
        public void PeopleAndOrganisations()
        {
            string bob = AdminDAL.perOrgAdd(new PerOrgInfo("", "Bob", 0, "it's bob"));
            string shop = AdminDAL.perOrgAdd(new PerOrgInfo("", "Shop", 1, ""));
            // Adding returns the new ID as a string, or "-2" for a taken name, while editing
            // returns an int.
            Assert.Equal("-2", AdminDAL.perOrgAdd(new PerOrgInfo("", "Bob", 0, "")));
            Assert.Equal(-2, AdminDAL.perOrgEdit(new PerOrgInfo(bob, "Shop", 0, "")));
            Assert.Equal(1, AdminDAL.perOrgEdit(new PerOrgInfo(bob, "Bobby", 0, "new")));
            PerOrgInfo p = AdminDAL.perOrgGetByID(bob);
            Assert.Equal("Bobby", p.PerOrgName);
            Assert.Equal("new", p.Remark);
            Assert.Equal(1, AdminDAL.perOrgGetByName("Shop").PerOrgType);
            Assert.Equal(shop, AdminDAL.perOrgGetByName("Shop").ID);
            Assert.Null(AdminDAL.perOrgGetByID("none"));
            Assert.True(AdminDAL.isHavePerOrgByName("Bobby"));
            // The two-argument form leaves out the row with the given ID, so a row does not clash
            // with its own name.
            Assert.False(AdminDAL.isHavePerOrgByName(bob, "Bobby"));
            Assert.True(AdminDAL.perOrgSortSet(bob, "9", shop, "8"));
            // The seeded person stays first; the other two follow their sort numbers, 8 before 9.
            Assert.Equal(new[] { "本人", "Shop", "Bobby" }, Column(AdminDAL.perOrgGetAll(), "perOrgName"));

            // perNameEdit renames the row found by its old name and gives it the new ID; when no
            // row has that name it adds one instead, as Alice shows.
            Assert.True(AdminDAL.perNameEdit("Bobby", "Robert", "rob"));
            Assert.Equal("Robert", AdminDAL.perOrgGetByID("rob").PerOrgName);
            Assert.True(AdminDAL.perNameEdit("Nobody", "Alice", "x"));
            Assert.NotNull(AdminDAL.perOrgGetByName("Alice"));

            string acc = NewAcc("Cash");
            string msg;
            RecordDAL.inAcc(Rec(acc, 5, null, "2024-02-01", per: "rob"), out msg);
            PlanDAL.add(Plan("p"));
            // The record written for "rob" keeps that row from being deleted.
            Assert.True(AdminDAL.isUseredPerOrg("rob"));
            Assert.Equal(-2, AdminDAL.perOrgDelByID("rob"));
            // Uniting "1" into "rob" removes "1" and moves its account ownership, its plan and
            // every record over to "rob", including the opening record written for "1".
            Assert.True(AdminDAL.perOrgUnite("1", "rob"));
            Assert.Null(AdminDAL.perOrgGetByID("1"));
            Assert.Equal("rob", AccountDAL.getByID(acc).OwnerID);
            Assert.Equal("rob", PlanDAL.getPlanByType("all")[0]["occuPerID"]);
            Assert.Null(DAHelper.execScalar("select * from tbRecord where occuPerID<>'rob'"));
            Assert.False(AdminDAL.isUseredPerOrg(shop));
            Assert.Equal(1, AdminDAL.perOrgDelByID(shop));

            // Adding into an emptied table must still work.
            DAHelper.execNonQuery("delete from tbPerOrg");
            Assert.NotEqual("-1", AdminDAL.perOrgAdd(new PerOrgInfo("", "First", 0, "")));
            Assert.NotNull(AdminDAL.perOrgGetByName("First"));
        }

        [Fact]
        public void Categories()
        {
            // CateInfo takes ID, name, type, parent ID ("0" at top level), remark and level.
            string food = AdminDAL.cateInOutAdd(new CateInfo("", "Food", 0, "0", "", 1));
            string meal = AdminDAL.cateInOutAdd(new CateInfo("", "Meal", 0, food, "", 2));
            string pay = AdminDAL.cateInOutAdd(new CateInfo("", "Pay", 1, "0", "", 1));
            // Names clash across the whole table, not only under one parent.
            Assert.Equal("-2", AdminDAL.cateInOutAdd(new CateInfo("", "Meal", 0, "0", "", 1)));
            Assert.Equal(-2, AdminDAL.cateInOutEdit(new CateInfo(meal, "Food", 0, food, "", 2)));
            Assert.Equal(1, AdminDAL.cateInOutEdit(new CateInfo(meal, "Meals", 0, food, "it's", 2)));
            CateInfo c = AdminDAL.cateGetByID(meal);
            Assert.Equal("Meals", c.Name);
            Assert.Equal("Food", c.ParentName);
            Assert.Equal(food, c.ParentID);
            Assert.Equal(2, c.Level);
            Assert.Null(AdminDAL.cateGetByID("none"));
            Assert.True(AdminDAL.isHaveCateByName("Meals"));
            Assert.False(AdminDAL.isHaveCateByName(meal, "Meals"));
            // The count includes two rows beyond the three added here, which cateGetNoHide leaves
            // out.
            Assert.Equal(5, AdminDAL.cateGetAll().Count);
            Assert.Equal(new[] { "Food", "Meals", "Pay" }, Column(AdminDAL.cateGetNoHide(), "cateName"));
            // Sort numbers order the flat list regardless of level, so Meals with 1 comes before
            // its parent Food with 9.
            Assert.True(AdminDAL.cateSortSet(food, "9", meal, "1"));
            Assert.Equal(new[] { "Meals", "Food", "Pay" }, Column(AdminDAL.cateGetNoHide(), "cateName"));

            PlanDAL.add(Plan("p", cate: pay));
            Assert.True(AdminDAL.isUseredCate(pay));
            // Pay is used by a plan and Meals by a record's second category, so both deletes
            // return -2.
            Assert.Equal(-2, AdminDAL.cateDelByID(pay));
            string msg;
            RecordDAL.outAcc(Rec(NewAcc("Cash"), null, 5, "2024-02-01", food, meal), out msg);
            Assert.Equal(-2, AdminDAL.cateDelByID(meal));
            string snack = AdminDAL.cateInOutAdd(new CateInfo("", "Snack", 0, food, "", 2));
            // A budget alone does not block deletion: the delete returns 1 and removes the budget
            // along with the category.
            PlanDAL.addBudget(new System.Collections.Specialized.NameValueCollection { { "cateId", snack }, { "m1", "1" } });
            Assert.Equal(1, AdminDAL.cateDelByID(snack));
            Assert.Null(PlanDAL.getBudgetByCate(snack));
            Assert.Null(AdminDAL.cateGetByID(snack));
        }

        [Fact]
        public void CateUniteIntoTopAndSecondLevel()
        {
            string food = AdminDAL.cateInOutAdd(new CateInfo("", "Food", 0, "0", "", 1));
            string meal = AdminDAL.cateInOutAdd(new CateInfo("", "Meal", 0, food, "", 2));
            string eat = AdminDAL.cateInOutAdd(new CateInfo("", "Eat", 0, "0", "", 1));
            string snack = AdminDAL.cateInOutAdd(new CateInfo("", "Snack", 0, eat, "", 2));
            string cash = NewAcc("Cash", 100);
            string msg;
            RecordDAL.outAcc(Rec(cash, null, 1, "2024-02-01", food, doId: "top"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 2, "2024-02-02", food, meal, doId: "second"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 3, "2024-02-03", eat, snack, doId: "snack"), out msg);

            // Uniting top-level Food into Eat moves Food's child Meal under Eat and rewrites each
            // record's first category. The second category is kept, and stays empty for the
            // top-level record.
            Assert.True(AdminDAL.cateUnite(food, eat));
            Assert.Null(AdminDAL.cateGetByID(food));
            Assert.Equal(eat, AdminDAL.cateGetByID(meal).ParentID);
            RecordInfo top = RecordDAL.getByID(RecId("top")), second = RecordDAL.getByID(RecId("second"));
            Assert.Equal(new[] { eat, "" }, new[] { top.CateID1, top.CateID2 });
            Assert.Equal(new[] { eat, meal }, new[] { second.CateID1, second.CateID2 });

            // Uniting a second-level category rewrites the record's second category and its cateID
            // column as well.
            Assert.True(AdminDAL.cateUnite(snack, meal));
            RecordInfo moved = RecordDAL.getByID(RecId("snack"));
            Assert.Equal(new[] { eat, meal }, new[] { moved.CateID1, moved.CateID2 });
            Assert.Equal(meal, DAHelper.execScalar("select cateID from tbRecord where doID='snack'"));
        }

        [Fact]
        public void OperationLog()
        {
            Assert.Equal(1, AdminDAL.logAdd("it's done", "me"));
            DateTime now = DateTime.Now;
            // logGet returns the entries between the two times; a window starting a minute ahead
            // is empty.
            DataView log = AdminDAL.logGet(now.AddMinutes(-5), now.AddMinutes(5));
            Assert.Equal("it's done", log[0]["content"]);
            Assert.Equal("me", log[0]["userName"]);
            Assert.Empty(AdminDAL.logGet(now.AddMinutes(1), now.AddMinutes(5)));
            // logDelByDate removes entries dated before the given time: five minutes back leaves
            // the entry, five minutes ahead removes it.
            Assert.True(AdminDAL.logDelByDate(now.AddMinutes(-5)));
            Assert.Single(AdminDAL.logGet(now.AddMinutes(-5), now.AddMinutes(5)));
            Assert.True(AdminDAL.logDelByDate(now.AddMinutes(5)));
            Assert.Empty(AdminDAL.logGet(now.AddMinutes(-5), now.AddMinutes(5)));
        }

        [Fact]
        public void DeletionLog()
        {
            DateTime now = DateTime.Now;
            Assert.Equal(1, AdminDAL.delLogAdd("tbRecord", "r1"));
            // delLogGetByDate returns the entries logged from the given time on.
            Assert.Equal("r1", AdminDAL.delLogGetByDate(now.AddMinutes(-5))[0]["delID"]);
            Assert.Empty(AdminDAL.delLogGetByDate(now.AddMinutes(5)));
        }
    }
}
