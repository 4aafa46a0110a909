using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using Selvetix.Finance.DataAccess;

// A fresh database made from the schema in a temporary folder, and DAHelper pointed at it.
string path = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid() + ".mdb");
DAHelper.ConnStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path;
string msg;
string[] schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")).Split(';');
// Splitting on ';' leaves blank pieces, such as the one after the final statement, so these are
// dropped before the statements run.
DAHelper.cusSqlListWithTran(schema.Where(s => s.Trim() != "").ToList(), out msg);

string cateId = AdminDAL.cateInOutAdd(new CateInfo("", "Transfer", (byte)CateInfo.emCateType.CateOut, "0", "", 1));

RecordInfo record(string accId, string inOrOut, decimal money, string date, RecordInfo.emTallyType type)
{
    // inOrOut picks the key that holds the amount: for example, "in" with 200 stores "200" under
    // "in".
    return new RecordInfo(new NameValueCollection { { "accID", accId }, { "cateID1", cateId }, { inOrOut, money.ToString() },
        { "occuDate", date }, { "doID", DAHelper.getID() }, { "isMain", "true" }, { "doType", ((byte)type).ToString() }, { "recType", "0" } });
}

string open(string name, decimal balance)
{
    AccountInfo a = new AccountInfo(new NameValueCollection { { "name", name }, { "accType", "1" }, { "balance", balance.ToString() },
        { "beginDate", "2024-01-01" }, { "flag", "0" }, { "moneyName", "人民币" } });
    return AccountDAL.add(a, record("", "in", balance, "2024-01-01", RecordInfo.emTallyType.开户), null, null, out msg);
}

string cash = open("Cash", 500);
string bank = open("Bank", 1000);
RecordDAL.transAcc(record(cash, "in", 200, "2024-02-01", RecordInfo.emTallyType.转账), record(bank, "out", 200, "2024-02-01", RecordInfo.emTallyType.转账), out msg);

Console.WriteLine("Cash: " + AccountDAL.getByID(cash).Balance + ", Bank: " + AccountDAL.getByID(bank).Balance);
// The range covers all of 2024, so both the 2024-01-01 opening record and the 2024-02-01 transfer
// fall inside it.
foreach (DataRowView r in RecordDAL.getRecByAccID(cash, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), "all"))
    Console.WriteLine(((DateTime)r["occuDate"]).ToString("yyyy-MM-dd") + "  in " + r["recIn"] + "  out " + r["recOut"] + "  balance " + r["accBalance"]);
File.Delete(path);
