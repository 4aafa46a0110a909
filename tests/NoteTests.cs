/*
 * Exercises Note, which keeps at most one note per day with a body, a short text and an awoke
 * flag, and can search notes and group them by month and year.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Selvetix.Finance.DataAccess.Tests
{
    public class NoteTests : DbTest
    {
        static readonly DateTime day = new DateTime(2024, 3, 5);

        static int[] Column(DataView dv, string name)
        {
            return dv.Cast<DataRowView>().Select(r => (int)r[name]).ToArray();
        }

        [Fact]
        public void KeepsADaysNote()
        {
            string body = "it's a \"quoted\" body; with ? and #";
            // The time of day is dropped, so the note is found by its bare date; the short text is
            // trimmed, and 1 marks a new note.
            Assert.Equal(1, Note.saveNote(day.AddHours(15), body, " 2024/1/31 ", true));
            DataRowView note = Note.getNoteByDate(day);
            Assert.Equal(body, note["body"]);
            Assert.Equal("2024/1/31", note["noteText"]);
            Assert.True((bool)note["awoke"]);

            // Saving again returns 2 for an update, and a text longer than 100 characters is cut
            // to 100 followed by "...".
            Assert.Equal(2, Note.saveNote(day, "new", new string('x', 120), false));
            Assert.Equal(new string('x', 100) + "...", Note.getNoteByDate(day)["noteText"]);
            Assert.False((bool)Note.getNoteByDate(day)["awoke"]);
            Assert.True(Note.setAwoke(day, true));
            Assert.True((bool)Note.getNoteByDate(day)["awoke"]);

            // An empty body with a blank text removes the note and returns 3; with no note left to
            // remove, the same call returns -5.
            Assert.Equal(3, Note.saveNote(day, "", " ", false));
            Assert.Null(Note.getNoteByDate(day));
            Assert.Equal(-5, Note.saveNote(day, "", "", false));
            Note.saveNote(day, "b", "t", false);
            Assert.True(Note.delNoteOne(day));
            Assert.False(Note.delNoteOne(day));
        }

        [Fact]
        public void FindsNotes()
        {
            foreach (string d in new[] { "2023-12-24", "2024-01-02", "2024-01-20", "2024-03-05", "2024-11-30" })
                Note.saveNote(DateTime.Parse(d), "b", "Café with Zoë on " + d, false);
            Assert.Null(Note.getNoteBySearch(""));
            // Search matches the text case-insensitively, even for "ë"; an empty term gives null
            // rather than every note.
            Assert.Equal(2, Note.getNoteBySearch("2024-01").Count);
            Assert.Equal(5, Note.getNoteBySearch("ZOË").Count);
            // getNoteByMonth takes any day in the month and lists that month's notes newest first.
            DataView jan = Note.getNoteByMonth(new DateTime(2024, 1, 15));
            Assert.Equal(new DateTime(2024, 1, 20), jan[0]["noteDate"]);
            Assert.Equal(2, jan.Count);
            // ym is year × 100 + month, newest first; a count limits the number of months, and 0
            // lists all four months that have notes.
            Assert.Equal(new[] { 202411, 202403 }, Column(Note.getNoteGroupMonth(2), "ym"));
            Assert.Equal(4, Note.getNoteGroupMonth(0).Count);
            // Given a year, only that year's months are listed; 2024-01 holds two notes.
            Assert.Equal(new[] { 202411, 202403, 202401 }, Column(Note.getNoteGroupMonth("2024"), "ym"));
            Assert.Equal(new[] { 1, 1, 2 }, Column(Note.getNoteGroupMonth("2024"), "cnt"));
            Assert.Equal(new[] { 2024, 2023 }, Column(Note.getNoteGroupYear(), "y"));
            Assert.Equal(new[] { 4, 1 }, Column(Note.getNoteGroupYear(), "cnt"));
        }

        [Fact]
        public void Reminders()
        {
            Note.saveNote(day, "b", "later", true);
            Note.saveNote(day.AddDays(-2), "b", "earlier", true);
            Note.saveNote(day.AddDays(-1), "b", "quiet", false);
            Note.saveNote(day.AddDays(1), "b", "future", true);
            // Due reminders are notes on or before the day with awoke set, oldest first; the quiet
            // note and tomorrow's note are left out.
            DataView due = Note.getAwokeByDate(day);
            Assert.Equal(new[] { "earlier", "later" }, due.Cast<DataRowView>().Select(r => (string)r["noteText"]));
            // setNoteAwokeNo clears the flag on that day's note.
            Assert.True(Note.setNoteAwokeNo(day.AddDays(-2)));
            Assert.Single(Note.getAwokeByDate(day));
        }
    }
}
