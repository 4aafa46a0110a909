/*
 * Exercises the record operations against a test database by posting income, expense, transfer,
 * claim, debt, asset, investment and insurance records. It then checks account balances, unit
 * totals, closing flags and the running balance stored on each record. Records written with a
 * lookup tag are found again through it, so a later edit or delete can act on the pair written
 * earlier. The query and search tests share one fixed January sample, so changing any record in it
 * changes several expected counts.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class RecordTests : DbTest
    {
        /// <summary>
        /// Receives the message out parameter of every call; the tests never read it and only check
        /// the returned flag.
        /// </summary>
        string msg;
        readonly string cash;
        /// <summary>
        /// Covers all of January 2024, which holds every record of the shared sample.
        /// </summary>
        readonly DateTime jan = new DateTime(2024, 1, 1), endJan = new DateTime(2024, 1, 31, 23, 59, 59);

        public RecordTests()
        {
            // Runs before each test, so every expected Cash balance below starts from 100.
            cash = NewAcc("Cash", 100);
        }

        [Fact]
        public void InOutAndTransferMoveBalancesAndRunningBalances()
        {
            string bank = NewAcc("Bank", 500);
            Assert.True(RecordDAL.inAcc(Rec(cash, 50, null, "2024-03-01"), out msg));
            Assert.True(RecordDAL.outAcc(Rec(cash, null, 30, "2024-02-01"), out msg));
            // Records are ordered by occurrence date, not by insertion. The 30 expense dated
            // February lands before the March income, so the running balances read 100, 70 (100 -
            // 30), 120 (70 + 50).
            Assert.Equal(new decimal[] { 100, 70, 120 }, RunningBalances(cash));
            // A transfer writes one record on each account: Cash gains 10 to reach 130 and Bank
            // drops to 490.
            Assert.True(RecordDAL.transAcc(Rec(cash, 10, null, "2024-04-01"), Rec(bank, null, 10, "2024-04-01"), out msg));
            Assert.Equal(130, Balance(cash));
            Assert.Equal(490, Balance(bank));
            Assert.Equal(new decimal[] { 500, 490 }, RunningBalances(bank));
        }

        [Fact]
        public void ClaimsAddAndClaimsInClosingTheAccount()
        {
            string claims = NewAcc("Claims", 0, 61);
            // Adding a claim moves 40 out of Cash and into the type 61 account.
            Assert.True(RecordDAL.claimsAdd(Rec(cash, null, 40, "2024-02-01"), Rec(claims, 40, null, "2024-02-01"), out msg));
            Assert.Equal(40, Balance(claims));
            // The true argument closes the account on repayment, so the flag becomes 201 and the
            // balances return to 100 and 0.
            Assert.True(RecordDAL.claimsIn(Rec(cash, 40, null, "2024-03-01"), Rec(claims, null, 40, "2024-03-01"), true, out msg));
            Assert.Equal(100, Balance(cash));
            Assert.Equal(0, Balance(claims));
            Assert.Equal(201, AccountDAL.getByID(claims).AccFlag);
        }

        [Fact]
        public void DebtAddAndDebtOutClosingTheAccount()
        {
            string debt = NewAcc("Debt", 0, 101);
            // Taking on debt puts 60 into Cash, raising it from 100 to 160.
            Assert.True(RecordDAL.debtAdd(Rec(debt, 60, null, "2024-02-01"), Rec(cash, 60, null, "2024-02-01"), out msg));
            Assert.Equal(160, Balance(cash));
            // Repaying with the closing argument true returns Cash to 100, leaves the debt at 0
            // and sets flag 201.
            Assert.True(RecordDAL.debtOut(Rec(debt, null, 60, "2024-03-01"), Rec(cash, null, 60, "2024-03-01"), true, out msg));
            Assert.Equal(100, Balance(cash));
            Assert.Equal(0, Balance(debt));
            Assert.Equal(201, AccountDAL.getByID(debt).AccFlag);
            // A further repayment against the already closed account, with closing false, is still
            // accepted.
            Assert.True(RecordDAL.debtOut(Rec(debt, null, 1, "2024-04-01"), Rec(cash, null, 1, "2024-04-01"), false, out msg));
        }

        [Fact]
        public void BigAssetsPayAndOut()
        {
            string house = NewAcc("House", 0, 41, 0);
            // Buying the asset moves 80 from Cash (100 to 20) into the type 41 account.
            Assert.True(RecordDAL.bigAssetsPay(Rec(house, 80, null, "2024-02-01"), Rec(cash, null, 80, "2024-02-01"), out msg));
            Assert.Equal(80, Balance(house));
            Assert.Equal(20, Balance(cash));
            // Selling for 90 takes no closing argument, yet it empties the asset's balance and
            // Total and marks it 201. Cash gets the full 90: 20 + 90 = 110.
            Assert.True(RecordDAL.bigAssetsOut(Rec(house, null, 80, "2024-03-01"), Rec(cash, 90, null, "2024-03-01"), out msg));
            AccountInfo a = AccountDAL.getByID(house);
            Assert.Equal(0, a.Balance);
            Assert.Equal(0, a.Total);
            Assert.Equal(201, a.AccFlag);
            Assert.Equal(110, Balance(cash));
        }

        [Fact]
        public void InvestInAndOutCarryQuantity()
        {
            string inv = NewAcc("Shares", 0, 51, 0);
            Assert.True(RecordDAL.investIn(Rec(inv, 50, null, "2024-02-01", quantity: 10), Rec(cash, null, 50, "2024-02-01"), out msg));
            // The purchase records 10 units for 50. Selling 4 units for 25 lowers the book balance
            // only by the 20 written on the sale: 50 - 20 = 30, units 10 - 4 = 6, and Cash ends at
            // 100 - 50 + 25 = 75.
            Assert.True(RecordDAL.investOut(Rec(inv, null, 20, "2024-03-01", quantity: 4), Rec(cash, 25, null, "2024-03-01"), true, out msg));
            AccountInfo a = AccountDAL.getByID(inv);
            Assert.Equal(30, a.Balance);
            Assert.Equal(6, a.Total);
            // The flag is 201 because the closing argument was true, even though 30 and 6 units
            // remain.
            Assert.Equal(201, a.AccFlag);
            Assert.Equal(75, Balance(cash));
            // The sale record stores the unit count left after it, 6, not the 4 sold.
            Assert.Equal(6, DAHelper.execScalar("select accQuantity from tbRecord where accID='" + inv + "' and occuDate=#2024/03/01 00:00:00#"));
        }

        [Fact]
        public void InsureOut()
        {
            string insure = NewAcc("Insurance", 300, 81);
            // An insurance payout adds 70 to Cash and takes 70 off the type 81 account's 300.
            Assert.True(RecordDAL.insureOut(Rec(cash, 70, null, "2024-02-01"), Rec(insure, null, 70, "2024-02-01"), out msg));
            Assert.Equal(170, Balance(cash));
            Assert.Equal(230, Balance(insure));
        }

        [Fact]
        public void EditRecordMovesBalancesAndRunningBalances()
        {
            string bank = NewAcc("Bank", 500);
            // Both halves of the transfer are tagged t so that getAboutByID can return them
            // together; the Bank half is marked as not the main record.
            RecordDAL.transAcc(Rec(cash, 10, null, "2024-02-01", doId: "t"), Rec(bank, null, 10, "2024-02-01", doId: "t", isMain: false), out msg);
            RecordDAL.inAcc(Rec(cash, 5, null, "2024-03-01"), out msg);
            // The edit replaces both halves: 10 becomes 30 and the date moves one day. Cash is
            // then 100 + 30 + 5 = 135 and Bank 500 - 30 = 470, with running balances recomputed in
            // date order.
            Assert.True(RecordDAL.editRecord(RecordDAL.getAboutByID(RecId("t")), Rec(cash, 30, null, "2024-02-02"), Rec(bank, null, 30, "2024-02-02", isMain: false), out msg));
            Assert.Equal(135, Balance(cash));
            Assert.Equal(new decimal[] { 100, 130, 135 }, RunningBalances(cash));
            Assert.Equal(470, Balance(bank));
            Assert.Equal(new decimal[] { 500, 470 }, RunningBalances(bank));

            RecordDAL.outAcc(Rec(cash, null, 80, "2024-04-01", doId: "o"), out msg);
            // A single record is edited with a null partner; cutting the 80 expense to 30 gives
            // 135 - 30 = 105.
            Assert.True(RecordDAL.editRecord(RecordDAL.getAboutByID(RecId("o")), Rec(cash, null, 30, "2024-04-01"), null, out msg));
            Assert.Equal(105, Balance(cash));

            Assert.True(RecordDAL.editRecord(RecordDAL.getAboutByID(RecId("t")), Rec(cash, 30, null, "2024-05-01"), Rec(bank, null, 30, "2024-05-01", isMain: false), out msg));
            // Moving the transfer to May puts it after the March income and the April expense, so
            // Cash now runs 100, 105, 75 (105 - 30), 105 (75 + 30).
            Assert.Equal(new decimal[] { 100, 105, 75, 105 }, RunningBalances(cash));
        }

        [Fact]
        public void EditRecordThatFailsChangesNoRunningBalance()
        {
            string shares = NewAcc("Shares", 0, 51, 0);
            RecordDAL.investIn(Rec(shares, 50, null, "2024-02-01", quantity: 10, doId: "b"), Rec(cash, null, 50, "2024-02-01", doId: "b", isMain: false), out msg);
            RecordDAL.investIn(Rec(shares, 20, null, "2024-03-01", quantity: 4), Rec(cash, null, 20, "2024-03-01"), out msg);
            // This edit of an investment purchase returns false. The assertions below check that
            // neither account's running balances moved.
            Assert.False(RecordDAL.editRecord(RecordDAL.getAboutByID(RecId("b")), Rec(shares, 60, null, "2024-02-01"), Rec(cash, null, 60, "2024-02-01", isMain: false), out msg));
            // Shares runs 0, 50, 70 and Cash 100, 50, 30, exactly as the two purchases left them.
            Assert.Equal(new decimal[] { 0, 50, 70 }, RunningBalances(shares));
            Assert.Equal(new decimal[] { 100, 50, 30 }, RunningBalances(cash));
        }

        [Fact]
        public void EditCreateAccRecordKeepsAddsAndRemovesTheSecondRecord()
        {
            string bank = NewAcc("Bank", 500);
            // Creating the account writes its opening record, tagged n, together with a Bank
            // record for the 50 that funds it. The new account's own record is passed an empty
            // account id.
            string acc = AccountDAL.add(Acc("New", balance: 50), Rec("", 50, null, "2024-02-01", doId: "n"), Rec(bank, null, 50, "2024-02-01", doId: "n", isMain: false), null, out msg);
            // Raising the opening amount to 60 also rewrites the Bank half: 500 - 60 = 440.
            Assert.True(RecordDAL.editCreateAccRecord(RecordDAL.getAboutByID(RecId("n")), Rec(acc, 60, null, "2024-02-01"), Rec(bank, null, 60, "2024-02-01", isMain: false), false, out msg));
            Assert.Equal(440, Balance(bank));
            Assert.Equal(new decimal[] { 60 }, RunningBalances(acc));

            // A null second record drops the Bank half, so Bank returns to 500 with only its
            // opening running balance left.
            Assert.True(RecordDAL.editCreateAccRecord(RecordDAL.getAboutByID(RecId("n")), Rec(acc, 60, null, "2024-02-01"), null, false, out msg));
            Assert.Equal(500, Balance(bank));
            Assert.Equal(new decimal[] { 500 }, RunningBalances(bank));

            // Supplying a second record again, with the same n tag, recreates the Bank half: 500 -
            // 20 = 480, and the group holds two records once more.
            Assert.True(RecordDAL.editCreateAccRecord(RecordDAL.getAboutByID(RecId("n")), Rec(acc, 60, null, "2024-02-01"), Rec(bank, null, 20, "2024-02-01", doId: "n", isMain: false), false, out msg));
            Assert.Equal(480, Balance(bank));
            Assert.Equal(2, RecordDAL.getAboutByID(RecId("n")).Count);
        }

        [Fact]
        public void DelRecordPutsBalancesBack()
        {
            string bank = NewAcc("Bank", 500);
            RecordDAL.transAcc(Rec(cash, 10, null, "2024-02-01", doId: "t"), Rec(bank, null, 10, "2024-02-01", doId: "t", isMain: false), out msg);
            RecordDAL.outAcc(Rec(cash, null, 5, "2024-03-01"), out msg);
            // Deleting the transfer pair undoes both sides and recomputes later running balances.
            // Cash's March expense now follows the 100 opening directly: 100 - 5 = 95.
            Assert.True(RecordDAL.delRecord(RecordDAL.getAboutByID(RecId("t")), out msg));
            Assert.Equal(95, Balance(cash));
            Assert.Equal(new decimal[] { 100, 95 }, RunningBalances(cash));
            Assert.Equal(500, Balance(bank));
            // Both tagged records are gone, so the lookup finds nothing.
            Assert.Null(RecId("t"));

            string shares = NewAcc("Shares", 0, 51, 0);
            RecordDAL.investIn(Rec(shares, 50, null, "2024-02-01", quantity: 100), Rec(cash, null, 50, "2024-02-01"), out msg);
            RecordDAL.investOut(Rec(shares, null, 20, "2024-03-01", quantity: 40, doId: "s"), Rec(cash, 25, null, "2024-03-01", doId: "s", isMain: false), false, out msg);
            // Deleting a sale of 40 units returns them to the investment's Total: 100 - 40 + 40 =
            // 100.
            Assert.True(RecordDAL.delRecord(RecordDAL.getAboutByID(RecId("s")), out msg));
            Assert.Equal(100, AccountDAL.getByID(shares).Total);
        }

        /// <summary>
        /// Investment account that Sample creates and QueriesRecords reads.
        /// </summary>
        string inv;

        /// <summary>
        /// Builds the shared January sample: categories food, its child meal, pay, and two with
        /// negative ids. It posts six records on Cash plus one investment purchase whose cash side
        /// is also on Cash. Only r2, r3 and r4 fall between the 10th and the 13th, which the search
        /// test relies on.
        /// </summary>
        void Sample()
        {
            Cate("food", 0);
            Cate("meal", 0, "food");
            Cate("pay", 1);
            Cate("-21", 200);
            Cate("-206", 0);
            inv = NewAcc("Shares", 0, 51, 0);
            RecordDAL.inAcc(Rec(cash, 1000, null, "2024-01-05", "pay", doId: "r1", remark: "salary"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 30, "2024-01-10", "food", "meal", doId: "r2", remark: "lunch"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 20, "2024-01-12", "-21", per: "p2", doId: "r3"), out msg);
            // The only Cash record with recType 21; r5 also carries 21 but sits on the investment
            // account.
            RecordDAL.inAcc(Rec(cash, 15, null, "2024-01-13", "-21", recType: 21, doId: "r4"), out msg);
            RecordDAL.outAcc(Rec(cash, null, 7, "2024-01-14", "-206", doId: "r6"), out msg);
            RecordDAL.investIn(Rec(inv, 100, null, "2024-01-15", "food", quantity: 10, recType: 21, doId: "r5"), Rec(cash, null, 100, "2024-01-15", "-206"), out msg);
        }

        [Fact]
        public void QueriesRecords()
        {
            Sample();
            RecordInfo r2 = RecordDAL.getByID(RecId("r2"));
            Assert.Equal(30, r2.RecOut);
            Assert.Null(r2.RecIn);
            Assert.Equal("meal", r2.CateID2);
            Assert.Equal(new DateTime(2024, 1, 10), r2.OccuDate);
            // An unknown id yields null.
            Assert.Null(RecordDAL.getByID("none"));
            // r2 was written alone, so its group holds one record.
            Assert.Single(RecordDAL.getAboutByID(RecId("r2")));
            Assert.Equal(7, RecordDAL.getRecByAccAndDate(cash, new[] { jan, endJan }).Count);
            // Balance as of 11 January is 100 + 1000 - 30 = 1070, with quantity 0 for a plain
            // account.
            Assert.Equal(new decimal[] { 1070, 0 }, RecordDAL.getAccBalanceForRecord(cash, "2024-01-11"));
            // For the investment account the pair is a balance of 100 and 10 units, from its only
            // purchase.
            Assert.Equal(new decimal[] { 100, 10 }, RecordDAL.getAccBalanceForRecord(inv, "2024-01-31"));
            DataRowView row = RecordDAL.getAboutByID(RecId("r2"))[0];
            // Given a record id and its creation time, the balance is taken just before that
            // record: 100 + 1000 = 1100, leaving out r2's own 30.
            Assert.Equal(new decimal[] { 1100, 0 }, RecordDAL.getAccBalanceForRecord(RecId("r2"), cash, "2024-01-10", row["createTime"].ToString()));

            Assert.Equal(6, RecordDAL.getRecByAccID(cash, jan, endJan, "all").Count);
            Assert.Equal(7, RecordDAL.getRecByAccID("", jan, endJan, "all").Count);
            // Type filter 21 on Cash matches only r4.
            Assert.Single(RecordDAL.getRecByAccID(cash, jan, endJan, "21"));
            // Only r5 is a record on an investment account.
            Assert.Single(RecordDAL.getRecByAccIDForInv("", jan, endJan));
            // Nine rows were updated in the last five minutes; a cutoff in the future returns
            // none.
            Assert.Equal(9, RecordDAL.getRecByDateForUpdateTime(DateTime.Now.AddMinutes(-5)).Count);
            Assert.Empty(RecordDAL.getRecByDateForUpdateTime(DateTime.Now.AddMinutes(5)));
            Assert.Equal(7, RecordDAL.getRecByDate("all", jan, endJan, "all", "").Count);
            // Person p2 on Cash matches only r3.
            Assert.Single(RecordDAL.getRecByDate("p2", jan, endJan, "all", cash));
            Assert.Equal(3, RecordDAL.getRecNoReByDate("all", jan, endJan, "all", true).Count);
            Assert.Single(RecordDAL.getRecNoReByDate("all", jan, endJan, "21", false));
            Assert.Single(RecordDAL.getRecByAccType("51", jan, endJan, "all"));
            // Level-one food covers r2, whose second-level category is meal, and r5, filed
            // directly under food.
            Assert.Equal(2, RecordDAL.getRecByCatePerDate("food", "all", true, jan, endJan, "all").Count);
            // meal as a second-level category for person 1 matches r2 alone.
            Assert.Single(RecordDAL.getRecByCatePerDate("meal", "1", false, jan, endJan, "all"));
            // On Cash only r2 falls under food, because r5's food record is on the investment
            // account.
            Assert.Single(RecordDAL.getRecByAccCateDate(cash, "food", true, jan, endJan));
            Assert.Equal(2, RecordDAL.getRecByPerDate("1", jan, endJan, false, "all", true).Count);
            Assert.Single(RecordDAL.getRecByPerDate("all", jan, endJan, true, "all", true));
            Assert.Equal(2, RecordDAL.getRecByPerDateAll("all", jan, endJan, true, "all").Count);
            Assert.Equal(3, RecordDAL.getRecByPerDateAll("all", jan, endJan, false, "all").Count);
            // Cash income is r1 and r4. Expense is r2, r3, r6 and the cash side of r5, six records
            // in all.
            Assert.Equal(2, RecordDAL.getRecByAccDate(cash, jan, endJan, "in").Count);
            Assert.Equal(4, RecordDAL.getRecByAccDate(cash, jan, endJan, "out").Count);
            Assert.Equal(6, RecordDAL.getRecByAccDate(cash, jan, endJan, "all").Count);
        }

        [Fact]
        public void SearchesRecordsByEachCondition()
        {
            Sample();
            // Runs one search over 10 to 13 January, where only r2, r3 and r4 fall, and returns
            // how many rows match.
            Func<string, string, string, bool, string, string, string, string, int> search = (acc, per, cate, levOne, remark, min, max, recType) =>
                RecordDAL.getRecSearch(new RecordSearchSelect(new DateTime(2024, 1, 10), new DateTime(2024, 1, 13), acc, per, cate, levOne, remark, min, max, recType)).Count;
            Assert.Equal(3, search("", "all", "", true, "", "", "", "all"));
            Assert.Equal(3, search(cash, "all", "", true, "", "", "", "all"));
            Assert.Equal(1, search(cash, "p2", "", true, "", "", "", "all"));
            // Amount bounds are inclusive: 20 and 30 keep r3 (20) and r2 (30) but drop r4 (15).
            Assert.Equal(2, search("", "all", "", true, "", "20", "30", "all"));
            // The remark is matched as a fragment: unc finds lunch on r2.
            Assert.Equal(1, search("", "all", "", true, "unc", "", "", "all"));
            Assert.Equal(1, search("", "all", "food", true, "", "", "", "all"));
            Assert.Equal(1, search("", "all", "meal", false, "", "", "", "all"));
            // meal is not a level-one category, so asking for it at level one matches nothing.
            Assert.Equal(0, search("", "all", "meal", true, "", "", "", "all"));
            Assert.Equal(1, search("", "all", "", true, "", "", "", "21"));
        }

        [Fact]
        public void CommonWords()
        {
            // The apostrophe checks that a quote in the word survives the insert and reads back
            // unchanged.
            Assert.True(RecordDAL.commWordAdd("it's"));
            Assert.True(RecordDAL.commWordAdd("b"));
            DataView words = RecordDAL.getCommWord();
            Assert.Equal("it's", words[0]["commWord"]);
            // Deleting by the returned wordID leaves only b.
            Assert.True(RecordDAL.commWordDel((string)words[0]["wordID"]));
            Assert.Single(RecordDAL.getCommWord());
        }
    }
}
