/*
 * A lock on the list guards every read and write, so concurrent requests never see it
 * half-changed.
 */
using System.Collections.Generic;

namespace Melrinix.X.Example
{
	// The example's in-memory note store, one for the whole service.
	public class NoteStore
	{
		private readonly List<Note> Notes = new List<Note>();

		public Note Add(string text)
		{
			lock (Notes)
			{
				// Ids follow the count: the first note gets 1 and the second gets 2.
				var note = new Note { Id = Notes.Count + 1, Text = text };
				Notes.Add(note);
				return note;
			}
		}

		public Note Find(int id)
		{
			lock (Notes)
			{
				return Notes.Find(note => note.Id == id);
			}
		}

		public List<Note> All()
		{
			lock (Notes)
			{
				// The caller gets a copy, so it can enumerate while other requests add notes.
				return new List<Note>(Notes);
			}
		}
	}
}
