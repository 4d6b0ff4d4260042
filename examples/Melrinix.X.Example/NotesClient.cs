/*
 * Client for the notes API built on BaseWebService's Operate calls: it posts a text, reads a note
 * by id and lists every note.
 */
using Melrinix.X.Common.RESTAPI.Services;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melrinix.X.Example
{
	public class NotesClient : BaseWebService
	{
		private readonly string NotesUrl;

		public NotesClient(IConfiguration config, string baseUrl)
			: base(config)
		{
			NotesUrl = baseUrl.TrimEnd('/') + "/api/notes";
		}

		public Task<Note> Post(string text)
		{
			return Operate<Note, Note>(NotesUrl, new Note { Text = text });
		}

		public Task<Note> Get(int id)
		{
			return Operate<Note>($"{NotesUrl}/{id}");
		}

		public Task<List<Note>> List()
		{
			return Operate<List<Note>>(NotesUrl);
		}
	}
}
