/*
 * Serves GET api/notes/{id} and POST api/notes from the shared NoteStore. Each action runs inside
 * BaseController's Perform helpers, so a thrown MelrinixException comes back as its status and
 * JSON body, as ExampleTests checks for 404 and 400.
 */
using Melrinix.X.Common.RESTAPI.Controllers;
using Melrinix.X.Common.UserResponse.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Melrinix.X.Example
{
	[Route("api/notes")]
	public class NotesController : BaseController
	{
		private readonly NoteStore Store;

		public NotesController(NoteStore store, ILogger<NotesController> logger)
			: base(logger)
		{
			Store = store;
		}

		[HttpGet("{id}")]
		public ActionResult Get(int id)
		{
			// Find gives null for an unknown id, and the ?? throw turns that into a 404 naming the
			// id.
			return Perform(id, param => Ok(Store.Find((int)param) ?? throw new MelrinixException(404, $"Note {param} not found")));
		}

		[HttpPost]
		public Task<ActionResult> Post(Note note)
		{
			return PerformAsync(() =>
			{
				// A null or empty text is refused before anything is stored.
				if (string.IsNullOrEmpty(note.Text))
				{
					throw new MelrinixException(400, "A note needs a text");
				}

				return Task.FromResult<ActionResult>(Ok(Store.Add(note.Text)));
			});
		}
	}
}
