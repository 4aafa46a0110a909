/*
 * Checks the statistics queries against nine fixed records on one Cash account opened the day
 * before 2024. The records are summed by person, category, month, year and account. Most totals
 * leave out the four records filed under negative-id categories, so many expected sums come from
 * the pay, food and meal records alone. Sums turns a result column into a sorted array with nulls
 * as 0, so comparisons ignore row order.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class StatTests : DbTest
    {
        /// <summary>
        /// start and end span all of 2024; next opens a year with no records, used to show that
        /// empty ranges give 0.
        /// </summary>
        readonly DateTime start = new DateTime(2024, 1, 1), end = new DateTime(2024, 12, 31, 23, 59, 59), next = new DateTime(2025, 1, 1);
        readonly string cash;

        public StatTests()
        {
            Cate("food", 0);
            Cate("meal", 0, "food");
            Cate("pay", 1);
            Cate("-205", 1);
            Cate("-206", 0);
            Cate("-41", 1);
            Cate("-45", 0);
            cash = NewAcc("Cash", 0, date: "2023-12-31");
            string msg;
            RecordDAL.inAcc(Rec(cash, 1000, null, "2024-01-05", "pay"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 30, "2024-01-10", "food", "meal"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 50, "2024-01-11", "food", per: "p2"), out msg);
            // The only record of recType 11, and one of the two for person p2.
            RecordDAL.inAcc(Rec(cash, 200, null, "2024-03-02", "pay", per: "p2", recType: 11), out msg);
            RecordDAL.outAcc(Rec(cash, null, 20, "2024-03-03", "food", "meal"), out msg);
            // These four use negative-id categories, and most person and month totals below
            // exclude them.
            RecordDAL.inAcc(Rec(cash, 300, null, "2024-01-12", "-205"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 300, "2024-01-12", "-206"), out msg);
            RecordDAL.inAcc(Rec(cash, 500, null, "2024-01-15", "-41"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 40, "2024-03-15", "-45"), out msg);
        }

        static decimal[] Sums(DataView dv, string name)
        {
            // DBNull becomes 0 and the values are sorted ascending, so expected arrays are written
            // smallest first.
            return dv.Cast<DataRowView>().Select(r => r[name] is DBNull ? 0 : (decimal)r[name]).OrderBy(d => d).ToArray();
        }

        [Fact]
        public void APersonsTotals()
        {
            // Person 1's income is only the 1000 pay record; the 300 and 500 in negative-id
            // categories are excluded.
            Assert.Equal(1000, StatDAL.perInStat("1", start, end));
            // The same query under the fi-FI culture must give the same total.
            Assert.Equal(1000, InCulture("fi-FI", () => StatDAL.perInStat("1", start, end)));
            // 1000 plus p2's 200.
            Assert.Equal(1200, StatDAL.perInStat("all", start, end));
            Assert.Equal(0, StatDAL.perInStat("all", next, next.AddYears(1)));
            // Person 1 spent 30 + 20 on meal; adding p2's 50 gives 100 for everyone.
            Assert.Equal(50, StatDAL.perOutStat("1", start, end));
            Assert.Equal(100, StatDAL.perOutStat("all", start, end));
            Assert.Equal(0, StatDAL.perOutStat("all", next, next.AddYears(1)));

            DataView per = StatDAL.getPerInOutStat(start, end, "all", false);
            Assert.Equal(4, per.Count);
            Assert.Equal("本人", per.Cast<DataRowView>().First(r => (string)r["occuPerId"] == "1")["perOrgName"]);
            Assert.Equal(6, StatDAL.getPerInOutStat(start, end, "all", true).Count);
            Assert.Equal(new decimal[] { 200 }, Sums(StatDAL.getPerInOutStat(start, end, "11", false), "inSum"));

            // food includes its child meal: 30 + 50 + 20 = 100, while meal alone is 50.
            Assert.Equal(100, StatDAL.getInOrOutByCateId("food", start, end, false));
            Assert.Equal(50, StatDAL.getInOrOutByCateId("meal", start, end, false));
            Assert.Equal(1200, StatDAL.getInOrOutByCateId("pay", start, end, true));
            Assert.Equal(0, StatDAL.getInOrOutByCateId("pay", next, next.AddYears(1), true));
        }

        [Fact]
        public void TotalsByCategory()
        {
            Assert.Equal(new decimal[] { 100 }, Sums(StatDAL.getStatByOneLevPer("all", start, end, false, "all", false), "sSum"));
            DataView withDebt = StatDAL.getStatByOneLevPer("all", start, end, false, "all", true);
            // With the last flag true, the 40 filed under -45 appears as its own row, ahead of
            // food's 100.
            Assert.Equal(new object[] { 40m, 100m }, withDebt.Cast<DataRowView>().Select(r => r["sSum"]));
            Assert.Equal("food", withDebt[1]["cateName"]);
            Assert.Equal(new decimal[] { 1000 }, Sums(StatDAL.getStatByOneLevPer("1", start, end, true, "all", false), "sSum"));
            Assert.Equal(new decimal[] { 200 }, Sums(StatDAL.getStatByOneLevPer("all", start, end, true, "11", false), "sSum"));

            // Rows are per category: pay with no expense, meal at 30 + 20, and the 50 filed
            // directly under food.
            Assert.Equal(new decimal[] { 0, 50, 50 }, Sums(StatDAL.getInOutStat(start, end, "all", "all", false), "outSum"));
            Assert.Equal(5, StatDAL.getInOutStat(start, end, "all", "all", true).Count);
            Assert.Equal(new decimal[] { 0, 50 }, Sums(StatDAL.getInOutStat(start, end, "p2", "all", false), "outSum"));
            Assert.Single(StatDAL.getInOutStat(start, end, "all", "11", false));

            // Within food, meal and the direct food record each come to 50.
            Assert.Equal(new decimal[] { 50, 50 }, Sums(StatDAL.getInOutStatByCateLevOne("food", start, end, "all", "all"), "outSum"));
            Assert.Equal(new decimal[] { 50 }, Sums(StatDAL.getInOutStatByCateLevOne("food", start, end, "p2", "0"), "outSum"));
        }

        [Fact]
        public void TotalsOverTime()
        {
            DataView year = StatDAL.getInOutStatByYear("all", "2024", "all", false);
            Assert.Equal(5, year.Count);
            // Month keys have no zero padding, so January is 2024-1.
            Assert.Equal(new[] { "2024-1", "2024-3" }, year.Cast<DataRowView>().Select(r => (string)r["stDate"]).Distinct().OrderBy(s => s));
            Assert.Equal(2, StatDAL.getInOutStatByYear("p2", "2024", "all", true).Count);

            DataView month = StatDAL.getInOutStatByMonth("all", start, end, "all", false);
            month.Sort = "stDate";
            // January income excludes the 300 and 500, and its expense is 30 + 50; March is 200 in
            // and 20 out.
            Assert.Equal(new object[] { "2024-1", 1000m, 80m }, new[] { month[0]["stDate"], month[0]["inSum"], month[0]["outSum"] });
            Assert.Equal(new object[] { "2024-3", 200m, 20m }, new[] { month[1]["stDate"], month[1]["inSum"], month[1]["outSum"] });
            Assert.Equal(new decimal[] { 200 }, Sums(StatDAL.getInOutStatByMonth("p2", start, end, "11", false), "inSum"));

            Assert.Equal(5, StatDAL.getInOutListByMonth("all", start, end, "all", false).Count);
            Assert.Equal(7, StatDAL.getInOutListByMonth("all", start, end, "all", true).Count);

            // Across all accounts, January income is 1000 + 500 = 1500, without the 300, and March
            // is 200.
            Assert.Equal(new decimal[] { 200, 1500 }, Sums(StatDAL.getInOutStatByMonthAndAcc("", start, end), "inSum"));
            // Cash expense is 30 + 50 + 300 = 380 for January and 20 + 40 = 60 for March.
            Assert.Equal(new decimal[] { 60, 380 }, Sums(StatDAL.getInOutStatByMonthAndAcc(cash, start, end), "outSum"));
        }

        [Fact]
        public void TotalsByAccount()
        {
            Assert.Equal(7, StatDAL.getAccInOutStat(cash, start, end).Count);
            // Per-account rows include every category: pay at 1000 + 200, then 500 and 300, and
            // zero income on the four expense rows.
            Assert.Equal(new decimal[] { 0, 0, 0, 0, 300, 500, 1200 }, Sums(StatDAL.getAccInOutStat(cash, start, end), "inSum"));
            string idle = NewAcc("Idle", 5, date: "2023-06-01");
            DataView acc = StatDAL.getAccStat(start, end);
            acc.Sort = "accName";
            // Cash totals 1000 + 200 + 300 + 500 = 2000 in and 30 + 50 + 20 + 300 + 40 = 440 out.
            Assert.Equal(new object[] { "Cash", 2000m, 440m }, new[] { acc[0]["accName"], acc[0]["inSum"], acc[0]["outSum"] });
            // Idle, opened in 2023 with 5 and no records, shows a null income sum rather than 0.
            Assert.Equal(new object[] { "Idle", DBNull.Value, 5m }, new[] { acc[1]["accName"], acc[1]["inSum"], acc[1]["balance"] });
        }
    }
}
