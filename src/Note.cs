/*
 * Stores one note per calendar day in tbNote, keyed by noteDate at midnight, and offers saving,
 * deleting, reminder-flag changes, text search and per-month or per-year counts. Every method
 * builds a SQL string and hands it to DAHelper, so the table is the only shared state. Dates are
 * rendered with the invariant culture as 'yyyy/MM/dd 00:00:00', so the time of day of an argument
 * never matters and any two DateTime values on the same day address the same row.
 */
using System;
using System.Data;
using System.Globalization;

namespace Selvetix.Finance.DataAccess
{
    /// <summary>
    /// 数据访问类:心情记事
    /// </summary>
    public sealed class Note
    {
        /// <summary>
        /// 对某天记事保存
        /// </summary>
        /// <param name="date"></param>
        /// <param name="body"></param>
        /// <param name="noteText"></param>
        /// <param name="isAwoke"></param>
        public static int saveNote(DateTime date, string body, string noteText,bool isAwoke)
        {
            // noteText must not be null, because Trim runs before the empty check; trimming first
            // means whitespace-only text counts as empty and removes the day's note.
            noteText = noteText.Trim();
            // The code treats a null scalar as no note for that day, and this answer decides
            // between delete, insert and update below.
            string sql = "select noteDate from tbNote where noteDate=#" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture) + "#;";
            object o = DAHelper.execScalar(sql);
            // Return codes: 3 deleted, 1 inserted, 2 updated; each negative code marks failure of
            // the matching step, and -5 means empty text with nothing to delete.
            if (string.IsNullOrEmpty(noteText))
            {
                //记事空，清除
                if (o == null)
                    return -5;//未找到
                else
                {
                    sql = "delete from tbNote where noteDate=#" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture) + "#;";
                    if (DAHelper.execNonQuery(sql) != 1)
                        return -3;
                    return 3;
                }
            }
            // Only a preview is kept in noteText while the full content travels in body: a
            // 150-character text is stored as its first 100 characters plus '...', 103 in all, and
            // text of 100 characters or fewer is kept whole.
            noteText = (noteText.Length > 100) ? (noteText.Substring(0, 100) + "...") : noteText;
            // body is handed to execNonQuery as the value for the ? placeholder rather than
            // spliced in, while noteText has single quotes doubled to stay inside its literal and
            // isAwoke renders as True or False.
            if (o == null)
            {
                //不存在，新增
                sql = "insert into tbNote(noteDate,body,noteText,awoke) values('" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture)
                    + "',?,'" + noteText.Replace("'", "''") + "'," + isAwoke.ToString() + ");";
                if (DAHelper.execNonQuery(sql,body)!=1)
                    return -1;
                return 1;
            }
            else
            {
                //更新
                sql = "update tbNote set body=?,noteText='" + noteText.Replace("'", "''") + "',awoke=" + isAwoke.ToString()
                    + " where noteDate=#" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture) + "#;";
                if (DAHelper.execNonQuery(sql,body) != 1)
                    return -2;
                return 2;
            }
        }

        /// <summary>
        /// 删除一个记事
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool delNoteOne(DateTime date)
        {
            string sql = "delete from tbNote where noteDate=#" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture) + "#;";
            // True only when exactly one row went away; a day with no note gives false.
            return DAHelper.execNonQuery(sql) == 1;
        }

        /// <summary>
        /// 查询日期的记事
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DataRowView getNoteByDate(DateTime date)
        {
            string sql = "select * from tbNote where noteDate=#" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture) + "#;";
            return DAHelper.getRowBySql(sql);
        }

        /// <summary>
        /// 设置awoke
        /// </summary>
        /// <param name="date"></param>
        /// <param name="isAwoke"></param>
        /// <returns></returns>
        public static bool setAwoke(DateTime date, bool isAwoke)
        {
            string sql = "update tbNote set awoke=" + isAwoke.ToString()
                + " where noteDate=#" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture) + "#;";
            return DAHelper.execNonQuery(sql) == 1;
        }

        /// <summary>
        /// 搜索记事
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static DataView getNoteBySearch( string key)
        {
            // A null or empty key returns null rather than a view, so callers must check before
            // using the result.
            if (string.IsNullOrEmpty(key))
                return null;
            // Searches only the preview column, not body, and lists the newest day first.
            string sql = "select noteDate,noteText,aWoke from tbNote where noteText like '%"+key.Replace("'", "''")+"%' order by noteDate desc";
            return DAHelper.getDvBySql(sql);
        }

        /// <summary>
        /// 获取某月的记事
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DataView getNoteByMonth(DateTime date)
        {
            // Both sides render the month without a leading zero, the database through 'm' and
            // .NET through 'M', so month 3 compares as '.../3' on each side.
            string sql = "select noteDate,noteText,awoke from tbNote where format(noteDate, 'yyyy/m')='"
                + date.ToString("yyyy/M") + "' order by noteDate desc;";
            return DAHelper.getDvBySql(sql);
        }

        /// <summary>
        /// 按月统计有记事的月份
        /// </summary>
        /// <returns></returns>
        public static DataView getNoteGroupMonth(int sum)
        {
            // A sum below 1 drops the TOP clause and returns every month; otherwise only the
            // newest sum months come back. ym packs year and month as year*100+month, so sorting
            // it descending puts the newest month first.
            string sql = "select "
                + ((sum < 1) ? "" : ("top " + sum.ToString()))
                + " count(*) as cnt, CLng(format(noteDate,'yyyymm')) as ym from tbNote "
                + " GROUP BY CLng(format(noteDate,'yyyymm')) "
                + " order by CLng(format(noteDate,'yyyymm')) desc;";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 按月统计某年有记事的月份
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        public static DataView getNoteGroupMonth(string year)
        {
            // year is spliced in unquoted, so it must be numeric text; grouping and the ym layout
            // match the overload above.
            string sql = "select count(*) as cnt, CLng(format(noteDate,'yyyymm')) as ym from tbNote where year(noteDate)=" + year
                + " GROUP BY CLng(format(noteDate,'yyyymm')) "
                + " order by CLng(format(noteDate,'yyyymm')) desc;";
            return DAHelper.getDvBySql(sql);
        }

        /// <summary>
        /// 按年统计有记事的年份
        /// </summary>
        /// <returns></returns>
        public static DataView getNoteGroupYear()
        {
            string sql = "select  count(*) as cnt, year(noteDate) as y from tbNote "
                + " GROUP BY year(noteDate) "
                + " order by year(noteDate) desc;";
            return DAHelper.getDvBySql(sql);
        }
        /// <summary>
        /// 获取到期叫醒的计划
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DataView getAwokeByDate(DateTime date)
        {
            // Returns reminder notes due on or before the given day, oldest first, so overdue
            // reminders appear together with the current day's.
            string sql = "select noteDate,noteText from tbNote where awoke"
                + " and noteDate<=#" + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture)
                + "# order by noteDate asc;";
            return DAHelper.getDvBySql(sql);
        }

        /// <summary>
        /// 设置计划不叫醒
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool setNoteAwokeNo(DateTime date)
        {
            // Same effect as setAwoke(date, false).
            string sql = "update tbNote set awoke=false where noteDate=#"
                + date.ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture) + "#;";
            return DAHelper.execNonQuery(sql) == 1;
        }
    }
}
