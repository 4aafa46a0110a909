/*
 * Exercises PlanDAL's plans, their dated plan items and the monthly category budgets. A plan's
 * DoSum counts its items. Editing can clear the items and reset the build time, and flag 201 takes
 * a plan out of effect.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class PlanTests : DbTest
    {
        [Fact]
        public void KeepsPlans()
        {
            string id = PlanDAL.add(Plan("rent", 15, "acc", "", "2024-12-31", money: 12.5m));
            PlanInfo p = PlanDAL.getByID(id);
            Assert.Equal("rent", p.Name);
            Assert.Equal(15, p.PlanType);
            Assert.Equal(12.5m, p.Money);
            Assert.Equal(new DateTime(2024, 1, 1), p.BeginDate);
            Assert.Equal(new DateTime(2024, 12, 31), p.EndDate);
            Assert.Equal("acc", p.AccMainID);
            // A null end date reads back as null.
            Assert.Null(PlanDAL.getByID(PlanDAL.add(Plan("open", 11))).EndDate);
            Assert.Null(PlanDAL.getByID("none"));

            PlanDAL.addPlanItem(id, new DateTime(2024, 2, 1), false);
            p.Name = "it's rent";
            // Editing with false keeps the existing item, so DoSum stays 1. With true the items
            // go, DoSum drops to 0 and LastBuildTime goes back to 1000-01-01 01:00.
            Assert.True(PlanDAL.editPlan(p, false));
            Assert.Equal("it's rent", PlanDAL.getByID(id).Name);
            Assert.Equal(1, PlanDAL.getByID(id).DoSum);
            Assert.True(PlanDAL.editPlan(p, true));
            Assert.Equal(0, PlanDAL.getByID(id).DoSum);
            Assert.False(PlanDAL.hasPlanItem(id));
            Assert.Equal(new DateTime(1000, 1, 1, 1, 0, 0), PlanDAL.getByID(id).LastBuildTime);

            Assert.True(PlanDAL.setPlanLastBuildTime(id, new DateTime(2024, 5, 6, 7, 8, 9)));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), PlanDAL.getByID(id).LastBuildTime);
            Assert.Equal(2, PlanDAL.getPlanByType("all").Count);
            Assert.Single(PlanDAL.getPlanByType("15"));
            // Flag 201 leaves only the other plan in effect.
            Assert.True(PlanDAL.setPlanFlag(id, 201));
            Assert.Equal(201, PlanDAL.getByID(id).PlanFlag);
            Assert.Single(PlanDAL.getPlanInEffect());

            PlanDAL.addPlanItem(id, new DateTime(2024, 2, 1), false);
            // del removes the plan's items with it.
            Assert.True(PlanDAL.del(id));
            Assert.Null(PlanDAL.getByID(id));
            Assert.False(PlanDAL.hasPlanItem(id));
        }

        [Fact]
        public void SetPlanFlagClosesTheAccountOfAShare()
        {
            string acc = NewAcc("Share");
            // When a plan whose out account is "share" is flagged 201, its main account is closed
            // and the plan itself is removed.
            string id = PlanDAL.add(Plan("share", accMain: acc, accOut: "share"));
            Assert.True(PlanDAL.setPlanFlag(id, 201));
            Assert.Equal(201, AccountDAL.getByID(acc).AccFlag);
            Assert.Null(PlanDAL.getByID(id));
        }

        [Fact]
        public void PlanItems()
        {
            string id = PlanDAL.add(Plan("rent"));
            string item = PlanDAL.addPlanItem(id, new DateTime(2024, 2, 1), false);
            string other = PlanDAL.addPlanItem(id, new DateTime(2024, 3, 1), false);
            // Each added item raises DoSum by one.
            Assert.Equal(2, PlanDAL.getByID(id).DoSum);
            Assert.True(PlanDAL.hasPlanItem(id));
            // Items match only on their exact date.
            Assert.True(PlanDAL.hasPlanItemByDate(id, new DateTime(2024, 2, 1)));
            Assert.False(PlanDAL.hasPlanItemByDate(id, new DateTime(2024, 2, 2)));
            // The list of undone items gives the February item first, while the plan's own list
            // gives the March item first.
            Assert.Equal(item, PlanDAL.getPlanItemNotDo()[0]["planItemId"]);
            Assert.Equal(other, PlanDAL.getPlanItemByPlan(id)[0]["planItemId"]);
            DataRowView row = PlanDAL.getPlanItemForDo(item);
            Assert.Equal("rent", row["planName"]);
            Assert.Equal(new DateTime(2024, 2, 1), row["itemDoDate"]);

            // setPlanItemDo marks one item as done; setPlanDoed marks an item and records the
            // given date as the plan's DoDate.
            Assert.True(PlanDAL.setPlanItemDo(item, true));
            Assert.True((bool)PlanDAL.getPlanItemForDo(item)["isDo"]);
            Assert.Single(PlanDAL.getPlanItemNotDo());
            Assert.True(PlanDAL.setPlanDoed(id, other, "2024-03-02"));
            Assert.Empty(PlanDAL.getPlanItemNotDo());
            Assert.Equal(new DateTime(2024, 3, 2), PlanDAL.getByID(id).DoDate);
            Assert.True(PlanDAL.delPlanItemOne(item));
            Assert.Single(PlanDAL.getPlanItemByPlan(id));
        }

        /// <summary>
        /// Puts each value under m1, m2 and so on, in order, after the category ID.
        /// </summary>
        static NameValueCollection Months(string cateId, params string[] months)
        {
            NameValueCollection v = new NameValueCollection { { "cateId", cateId } };
            for (int m = 0; m < months.Length; m++)
                v.Add("m" + (m + 1), months[m]);
            return v;
        }

        [Fact]
        public void Budgets()
        {
            // Food is the parent of Meal and Snack.
            Cate("food", 0);
            Cate("meal", 0, "food");
            Cate("snack", 0, "food");
            Assert.True(PlanDAL.addBudget(Months("meal", "10.5", "", "3")));
            Assert.True(PlanDAL.addBudget(Months("snack", "2")));
            // Budgeting the children also gives their parent Food a budget row, but
            // getBudgetByCate finds only the children's rows.
            DataView all = PlanDAL.getBudgetAll();
            Assert.Equal(new[] { "food", "meal", "snack" }, all.Cast<DataRowView>().Select(r => (string)r["cateId"]).OrderBy(c => c));
            Assert.Equal(10.5m, PlanDAL.getBudgetByCate("meal")["m1"]);
            // An empty month is stored as DBNull.
            Assert.Equal(DBNull.Value, PlanDAL.getBudgetByCate("meal")["m2"]);
            Assert.Null(PlanDAL.getBudgetByCate("food"));

            // The parent's month is the sum of its children's: 10.5 + 2 = 12.5 for January. The
            // result comes back as a string.
            Assert.Equal(12.5m, decimal.Parse(PlanDAL.getBudgetByMonth("food", 1)));
            Assert.Equal(3m, decimal.Parse(PlanDAL.getBudgetByMonth("meal", 3)));
            // editBudget rewrites all twelve months: January becomes DBNull and December 7, so
            // Food's January drops to Snack's 2.
            Assert.True(PlanDAL.editBudget(Months("meal", "", "", "", "", "", "", "", "", "", "", "", "7")));
            Assert.Equal(DBNull.Value, PlanDAL.getBudgetByCate("meal")["m1"]);
            Assert.Equal(7m, decimal.Parse(PlanDAL.getBudgetByMonth("meal", 12)));
            Assert.Equal(2m, decimal.Parse(PlanDAL.getBudgetByMonth("food", 1)));
        }
    }
}
