/*
 * Covers the administrative data layer: taking in rows exported from another copy of the database,
 * upgrading a database stripped back to an older schema, and clearing all user data. The import
 * calls receive values already written as SQL literals, so string values carry their own quotes.
 * The tests then read rows back through the normal data access classes to confirm balances, unit
 * totals and timestamps.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class SystemTests : DbTest
    {
        /// <summary>
        /// Quoted timestamp literal used throughout the imported rows; the currency's UpdateTime
        /// reads back as exactly this value.
        /// </summary>
        const string T = "'2024/03/01 10:00:00'";

        static string[] Record(string id, string accId, string recIn, string recOut, string quantity, string date)
        {
            // recIn and recOut are each passed twice, and the fixed second timestamp is the one
            // getRecUpdateTime reports after an edit.
            return new[] { "'" + id + "'", "'" + accId + "'", "", "", "", recIn, recIn, recOut, recOut, quantity, date, "", "'d'", "11", "True", "'r'", T, "'2024/03/02 11:00:00'", "0" };
        }

        [Fact]
        public void TakesInAnotherCopysChanges()
        {
            Assert.True(AdminDAL.moneyInAdd("'Euro'", "7.8", "'EUR'", T));
            // The imported update time is stored as given, not replaced by the current time.
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), AdminDAL.moneyTypeGetByName("Euro").UpdateTime);
            Assert.True(AdminDAL.cateInAdd(new[] { "'x1'", "'Travel'", "", "0", "1", "''", T, T }, "'0'"));
            Assert.Equal("Travel", AdminDAL.cateGetByID("x1").Name);
            Assert.True(AdminDAL.perOrgInAdd(new[] { "'p9'", "'Carol'", "0", "''", T, T }));
            Assert.Equal("Carol", AdminDAL.perOrgGetByID("p9").PerOrgName);
            // The account's owner comes from the separate p9 argument, and its unit Total starts
            // at 0.
            Assert.True(AdminDAL.accountInAdd(new[] { "'a1'", "'Shares'", "51", "''", "", "", "'Euro'", T, "''", "0", T, T }, "'p9'", "''"));
            AccountInfo a = AccountDAL.getByID("a1");
            Assert.Equal(0, a.Total);
            Assert.Equal("p9", a.OwnerID);
            string[] plan = { "'pl'", "'Rent'", "15", "'month'", T, "null", "null", "0", "12", "False", "9.5", "", "", "", "", "0", "''", T, T, "0", T };
            Assert.True(AdminDAL.planInAdd(plan, "'x1'", "'p9'", "'a1'", "''"));
            plan[1] = "'Rent 2'";
            // The edit reuses the same array with a changed name, and only the name is checked.
            Assert.True(AdminDAL.planInEdit(plan, "'x1'", "'p9'", "'a1'", "''"));
            Assert.Equal("Rent 2", PlanDAL.getByID("pl").Name);

            // Importing an income of 100 with 10 units updates the account's balance and Total.
            Assert.True(AdminDAL.RecInAdd(Record("r1", "a1", "100", "", "10", T), "'a1'", "'x1'", "'x1'", "''", "'p9'"));
            Assert.Equal(new decimal?[] { 100, 10 }, new[] { Balance("a1"), AccountDAL.getByID("a1").Total });
            // The edit applies the new amount and units in place, giving 150 and 12 rather than
            // adding them to the old values.
            Assert.True(AdminDAL.RecInEdit(Record("r1", "a1", "150", "", "12", T), "'a1'", "'x1'", "'x1'", "''", "'p9'"));
            Assert.Equal(new decimal?[] { 150, 12 }, new[] { Balance("a1"), AccountDAL.getByID("a1").Total });
            Assert.Equal(150, RecordDAL.getByID("r1").RecIn);
            Assert.Equal(new DateTime(2024, 3, 2, 11, 0, 0), AdminDAL.getRecUpdateTime("r1"));
            Assert.True(AdminDAL.RecInAdd(Record("r3", "a1", "", "50", "5", T), "'a1'", "'x1'", "'x1'", "''", "'p9'"));
            // Deleting r3, an expense of 50 with 5 units, leaves the Total at 12.
            Assert.True(AdminDAL.RecInDel(new[] { "'dl'", "'tbRecord'", "'r3'" }));
            Assert.Equal(12, AccountDAL.getByID("a1").Total);
            // Removing r1 as well brings balance and Total to 0, and the record is gone.
            Assert.True(AdminDAL.RecInDel(new[] { "'dl'", "'tbRecord'", "'r1'" }));
            Assert.Equal(new decimal?[] { 0, 0 }, new[] { Balance("a1"), AccountDAL.getByID("a1").Total });
            Assert.Null(RecordDAL.getByID("r1"));

            string cash = NewAcc("Cash", 100);
            Assert.True(AdminDAL.RecInAdd(Record("r2", cash, "", "30", "", T), "'" + cash + "'", "'x1'", "'x1'", "''", "'p9'"));
            Assert.Equal(70, Balance(cash));
            // The balance follows the separate account argument rather than the src id inside the
            // array: Cash goes 70 + 40 = 110.
            Assert.True(AdminDAL.RecInAdd(Record("r5", "src", "40", "", "", T), "'" + cash + "'", "'x1'", "'x1'", "''", "'p9'"));
            Assert.Equal(110, Balance(cash));
            // Editing 40 to 60 applies only the difference: 110 + 20 = 130.
            Assert.True(AdminDAL.RecInEdit(Record("r5", "src", "60", "", "", T), "'" + cash + "'", "'x1'", "'x1'", "''", "'p9'"));
            Assert.Equal(130, Balance(cash));
            // Deleting an id that does not exist reports false.
            Assert.False(AdminDAL.RecInDel(new[] { "'dl'", "'tbRecord'", "'none'" }));
        }

        [Fact]
        public void UpgradesAnOlderDatabase()
        {
            string msg;
            // Removes the columns, the note table and the two categories that the upgrade steps
            // add back. It then writes rows without running balances, quantities or record types,
            // all in one transaction.
            Assert.Equal(1, DAHelper.cusSqlListWithTran(new List<string> {
                "alter table tbRecord drop column accBalance", "alter table tbRecord drop column accQuantity", "alter table tbRecord drop column recType",
                "alter table tbPlan drop column pRecType", "alter table tbPlan drop column lastBuildTime", "drop table tbNote",
                "delete from tbCateInOut where cateId='-29' or cateId='-30'",
                "insert into tbAccount (accID,accName,accType,balance) values ('inv','Shares',51,80)",
                "insert into tbAccount (accID,accName,accType,balance) values ('cash','Cash',1,70)",
                "insert into tbRecord (recordID,accID,cateID,recIn,quantity,occuDate) values ('b','inv','-35',100,10,'2024/02/01')",
                "insert into tbRecord (recordID,accID,cateID,recOut,quantity,occuDate) values ('c','inv','-36',20,4,'2024/03/01')",
                "insert into tbRecord (recordID,accID,cateID,recIn,occuDate) values ('e','inv','x',5,'2024/04/01')",
                "insert into tbRecord (recordID,accID,cateID,recIn,occuDate) values ('a','cash','x',100,'2024/01/01')",
                "insert into tbRecord (recordID,accID,cateID,recOut,occuDate) values ('d','cash','x',30,'2023/12/01')",
                "insert into tbPlan (planID,planName,planType,beginDate,doTimes,planMoney,cateID) values ('p','Plan',15,'2024/01/01',0,0,'-71')" }, out msg));
            // Confirms the drop took effect before the upgrade runs.
            Assert.False(AdminDAL.checkIsExitField("tbRecord", "accBalance"));

            // The four upgrade steps run twice to show that a second pass succeeds and gives the
            // same results.
            for (int run = 0; run < 2; run++)
            {
                Assert.True(AdminDAL.addCateInOut1_3());
                Assert.True(AdminDAL.setRecTab1_3());
                Assert.True(AdminDAL.setDBAfterRe1_5());
                Assert.True(AdminDAL.setDBAfterRe1_7(new DateTime(2024, 5, 1)));

                // The field lookup ignores case, as ACCQUANTITY shows.
                Assert.True(AdminDAL.checkIsExitField("tbRecord", "accBalance") && AdminDAL.checkIsExitField("tbRecord", "ACCQUANTITY"));
                Assert.True(AdminDAL.checkIsExitField("tbPlan", "pRecType") && AdminDAL.checkIsExitField("tbPlan", "lastBuildTime"));
                // Running balances are rebuilt from zero in date order, not from the stored
                // balance: the December expense gives -30, then the 100 income gives 70.
                Assert.Equal(new decimal[] { -30, 70 }, RunningBalances("cash"));
                // Investment: 100, then 100 - 20 = 80, then 80 + 5 = 85.
                Assert.Equal(new decimal[] { 100, 80, 85 }, RunningBalances("inv"));
                // Units after the -36 sale are 10 - 4 = 6, while a plain account's record keeps a
                // null quantity.
                Assert.Equal(6, DAHelper.execScalar("select accQuantity from tbRecord where recordID='c'"));
                Assert.Equal(DBNull.Value, DAHelper.execScalar("select accQuantity from tbRecord where recordID='a'"));
                // The upgrade sets recType 21 on the -36 record and 0 on ordinary ones.
                Assert.Equal((byte)21, DAHelper.execScalar("select recType from tbRecord where recordID='c'"));
                Assert.Equal((byte)0, DAHelper.execScalar("select recType from tbRecord where recordID='a'"));
                PlanInfo p = PlanDAL.getByID("p");
                Assert.Equal(21, p.PRecType);
                // The plan's last build time is the date passed to the upgrade step.
                Assert.Equal(new DateTime(2024, 5, 1), p.LastBuildTime);
                CateInfo c = AdminDAL.cateGetByID("-29");
                // Category -29 is restored with type 200 at level 1, and the table holds exactly
                // two rows on both passes.
                Assert.Equal(new object[] { 200, 1 }, new object[] { (int)c.CateType, (int)c.Level });
                Assert.Equal(2, DAHelper.getDvBySql("select * from tbCateInOut").Count);
                // The recreated note table accepts a new note on each pass.
                Assert.Equal(1, Note.saveNote(new DateTime(2024, run + 1, 1), "body", "text", false));
            }
        }

        [Fact]
        public void ClearDBKeepsCurrenciesPeopleAndCategories()
        {
            string cash = NewAcc("Cash", 100);
            // Adds a plan and one plan item so the plan tables have rows to clear.
            PlanDAL.addPlanItem(PlanDAL.add(Plan("p", accMain: cash)), new DateTime(2024, 2, 1), false);
            AdminDAL.logAdd("x", "me");
            AdminDAL.delLogAdd("tbRecord", "x");
            Note.saveNote(new DateTime(2024, 2, 1), "b", "t", false);
            Assert.True(AdminDAL.ClearDB());
            // execScalar returns null on an empty table, so each of these tables must have been
            // emptied.
            foreach (string table in new[] { "tbLog", "tbDelLog", "tbPlanItem", "tbPlan", "tbRecord", "tbAccount", "tbNote" })
                Assert.Null(DAHelper.execScalar("select * from " + table));
            // Currencies, people and categories keep at least one row.
            foreach (string table in new[] { "tbMoneyType", "tbPerOrg", "tbCateInOut" })
                Assert.NotNull(DAHelper.execScalar("select * from " + table));
        }
    }
}
