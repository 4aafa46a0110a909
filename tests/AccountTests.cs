/*
 * Exercises AccountDAL on a fresh database for each test. Balances are checked through getByID,
 * and the per-record running balances are read straight from tbRecord. Opening an account writes
 * an opening record, and may also write a transfer record on another account and a plan. Editing,
 * uniting, closing and deleting are each checked for their effect on records and plans. A rejected
 * duplicate name comes back as "-2" or -2 and leaves the table unchanged.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class AccountTests : DbTest
    {
        [Fact]
        public void AddOpensAnAccountWithItsRecordTransferAndTurnedTransferPlan()
        {
            string bank = NewAcc("Bank", 1000);
            string msg;
            // The transfer record moves 300 out of Bank, so Bank's running balances go 1000 then
            // 700. The type 18 plan comes in with Bank as its out account and is stored turned
            // round: Bank becomes its main account and the new Cash account its out account.
            string cash = AccountDAL.add(Acc("Cash", balance: 300), Rec("", 300, null, "2024-02-01"), Rec(bank, null, 300, "2024-02-01"), Plan("p", 18, accOut: bank), out msg);

            Assert.Equal(300, Balance(cash));
            Assert.Equal(new decimal[] { 300 }, RunningBalances(cash));
            Assert.Equal(700, Balance(bank));
            Assert.Equal(new decimal[] { 1000, 700 }, RunningBalances(bank));
            DataRowView plan = PlanDAL.getPlanByType("18")[0];
            Assert.Equal(bank, plan["accMainID"]);
            Assert.Equal(cash, plan["accOutID"]);

            // Names clash without regard to case, so "CASH" is refused and the account count stays
            // at two.
            Assert.Equal("-2", AccountDAL.add(Acc("CASH"), Rec("", 1, null, "2024-03-01"), null, null, out msg));
            Assert.Equal(2, AccountDAL.getAll().Count);

            // Under de-DE the decimal separator is a comma; the amount must still be stored as
            // 12.5 when add runs in that culture.
            AccountInfo euro = Acc("Euro", balance: 12.5m);
            RecordInfo open = Rec("", 12.5m, null, "2024-02-01");
            string id = InCulture("de-DE", () => AccountDAL.add(euro, open, null, null, out string m));
            Assert.Equal(12.5m, Balance(id));
            Assert.Equal(new decimal[] { 12.5m }, RunningBalances(id));
        }

        [Fact]
        public void AddGivesANonTransferPlanTheNewAccount()
        {
            string msg;
            // Unlike type 18, a type 15 plan is not turned: its out account "x" stays, and the new
            // account only fills the main account.
            string cash = AccountDAL.add(Acc("Cash"), Rec("", 0, null, "2024-02-01"), null, Plan("p", 15, accOut: "x"), out msg);
            Assert.Equal(cash, PlanDAL.getPlanByType("15")[0]["accMainID"]);
        }

        [Fact]
        public void AddDebtAccountWithItsDebtRecordAndTransferIn()
        {
            string bank = NewAcc("Bank", 100);
            string msg;
            // The debt record carries 500 in on the new type 101 account, and the transfer record
            // brings 500 into Bank, so Bank goes from 100 to 600.
            string debt = AccountDAL.addDebtAcc(Acc("Loan", 101, 500), Rec("", 500, null, "2024-02-01", doType: 35), Rec(bank, 500, null, "2024-02-01"), null, out msg);

            Assert.Equal(500, Balance(debt));
            Assert.Equal(new decimal[] { 500 }, RunningBalances(debt));
            Assert.Equal(600, Balance(bank));
            // A second "Loan" is refused with "-2".
            Assert.Equal("-2", AccountDAL.addDebtAcc(Acc("Loan", 101), Rec("", 1, null, "2024-02-01"), null, null, out msg));
        }

        [Fact]
        public void EditChangesDetailsButNotToAnotherAccountsName()
        {
            string cash = NewAcc("Cash");
            NewAcc("Bank");
            // Keeping the account's own name passes the clash check, and the apostrophe in the
            // remark must survive the write.
            Assert.Equal(1, AccountDAL.edit(cash, "Cash", "no1", "1", "", "2023-05-06", "it's mine"));
            AccountInfo a = AccountDAL.getByID(cash);
            Assert.Equal(new DateTime(2023, 5, 6), a.BeginDate);
            Assert.Equal("it's mine", a.Remark);
            Assert.Equal("no1", a.AccNO);
            // Another account's name, even in different case, is refused.
            Assert.Equal(-2, AccountDAL.edit(cash, "BANK", "", "", "", "2023-05-06", ""));
        }

        [Fact]
        public void EditBalanceAddsItsRecordAndSetsBalanceAndTotal()
        {
            string fund = NewAcc("Fund", 100, 21, 1);
            string msg;
            // editBalance stores the new balance and total as given rather than summing them. The
            // record brings 150 in on top of 100, giving running balances of 100 then 250, and the
            // total string "5" is stored as 5.
            Assert.True(AccountDAL.editBalance(fund, 250, "5", Rec(fund, 150, null, "2024-02-01", doType: 8), out msg));
            AccountInfo a = AccountDAL.getByID(fund);
            Assert.Equal(250, a.Balance);
            Assert.Equal(5, a.Total);
            Assert.Equal(new decimal[] { 100, 250 }, RunningBalances(fund));
            // A null total clears the stored total.
            Assert.True(AccountDAL.editBalance(fund, 0, null, Rec(fund, null, 250, "2024-03-01"), out msg));
            Assert.Null(AccountDAL.getByID(fund).Total);
        }

        [Fact]
        public void UniteMovesRecordsPlansBalanceAndTotalAndRecomputesRunningBalances()
        {
            string to = NewAcc("To", 100, 21, 5);
            string from = NewAcc("From", 50, 21, 3, "2024-01-10");
            string msg;
            RecordDAL.inAcc(Rec(to, 10, null, "2024-01-20"), out msg);
            PlanDAL.add(Plan("p", accMain: from));

            // Records are re-chained in date order across both accounts: To's opening 100 on 1
            // Jan, From's 50 on 10 Jan (150), then the 10 in on 20 Jan (160). The totals add, 5 +
            // 3 = 8, From is removed, and its plan now points at To.
            Assert.True(AccountDAL.uniteAcc(from, to));
            AccountInfo a = AccountDAL.getByID(to);
            Assert.Equal(160, a.Balance);
            Assert.Equal(8, a.Total);
            Assert.Null(AccountDAL.getByID(from));
            Assert.Equal(new decimal[] { 100, 150, 160 }, RunningBalances(to));
            Assert.Equal(to, PlanDAL.getPlanByType("all")[0]["accMainID"]);

            // Uniting an account with no total leaves To's total at 8 instead of clearing it.
            Assert.True(AccountDAL.uniteAcc(NewAcc("No total", 20, 21), to));
            Assert.Equal(8, AccountDAL.getByID(to).Total);
        }

        [Fact]
        public void SortSetReordersAccounts()
        {
            string a = NewAcc("A");
            string b = NewAcc("B");
            // Each account takes the sort number passed with it, so B with "1" comes before A with
            // "2".
            Assert.True(AccountDAL.sortSet(a, "2", b, "1"));
            Assert.Equal(new[] { b, a }, AccountDAL.getAll().Cast<DataRowView>().Select(r => (string)r["accID"]));
        }

        [Fact]
        public void LooksAccountsUp()
        {
            string cash = NewAcc("Cash");
            string claims = NewAcc("Claims", 0, 61);
            string fund = NewAcc("Fund", 0, 21, 0);
            // The fourth argument moves Fund to owner "other", so owner "1" then has two accounts;
            // "-1" matches every type and "all" every owner.
            AccountDAL.edit(fund, "Fund", "", "other", "", "2024-01-01", "");
            Assert.Equal(3, AccountDAL.getAll().Count);
            Assert.Equal(claims, AccountDAL.getByType("61")[0]["accID"]);
            Assert.Null(AccountDAL.getByID("unknown"));
            Assert.Equal(2, AccountDAL.getAccByPerAndType("1", "-1").Count);
            Assert.Equal(cash, AccountDAL.getAccByPerAndType("1", "1")[0]["accID"]);
            Assert.Equal(3, AccountDAL.getAccByPerAndType("all", "-1").Count);

            string msg;
            AccountDAL.close(cash, out msg);
            AccountDAL.close(claims, out msg);
            // Closed accounts drop out of the owner lookup and are counted by getLogoutAcc
            // instead, with an accYear. "-1" counts both closed accounts, "ClaimsDebt" picks up
            // the type 61 account, and Fund, never closed, gives no row for "21".
            Assert.Single(AccountDAL.getAccByPerAndType("all", "-1"));
            DataView all = AccountDAL.getLogoutAcc("-1");
            Assert.Equal(2, all[0]["accCount"]);
            Assert.Equal("2024", all[0]["accYear"]);
            Assert.Equal(1, AccountDAL.getLogoutAcc("ClaimsDebt")[0]["accCount"]);
            Assert.Equal(1, AccountDAL.getLogoutAcc("1")[0]["accCount"]);
            Assert.Empty(AccountDAL.getLogoutAcc("21"));
        }

        [Fact]
        public void CloseDropsPlansAndOpenReopens()
        {
            string cash = NewAcc("Cash");
            PlanDAL.add(Plan("p", accMain: cash));
            string msg;
            // Closing sets AccFlag to 201 and removes the plans that use the account; open puts
            // the flag back to 0.
            Assert.True(AccountDAL.close(cash, out msg));
            Assert.Equal(201, AccountDAL.getByID(cash).AccFlag);
            Assert.Empty(PlanDAL.getPlanByType("all"));
            Assert.Equal(2, AccountDAL.getCloseAccSql(cash).Count);
            Assert.True(AccountDAL.open(cash));
            Assert.Equal(0, AccountDAL.getByID(cash).AccFlag);
        }

        [Fact]
        public void IsUseredAccountAndDelete()
        {
            string cash = NewAcc("Cash");
            PlanDAL.add(Plan("p", accMain: cash));
            PlanDAL.add(Plan("q", accOut: "planned"));
            // -1 means the account is a plan's main account and -2 a plan's out account; "planned"
            // is only an ID inside a plan, never an account.
            Assert.Equal(-1, AccountDAL.isUseredAccount(cash));
            Assert.Equal(-2, AccountDAL.isUseredAccount("planned"));
            Assert.Equal(0, AccountDAL.isUseredAccount("free"));

            string msg;
            // Deleting removes the account's records (here its opening record) and its plan, while
            // the plan naming other accounts stays.
            Assert.True(AccountDAL.delById(cash, out msg));
            Assert.Null(AccountDAL.getByID(cash));
            Assert.Null(DAHelper.execScalar("select * from tbRecord"));
            Assert.Single(PlanDAL.getPlanByType("all"));
        }
    }
}
