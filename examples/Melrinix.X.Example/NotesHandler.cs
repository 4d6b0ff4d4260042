/*
 * Minimal-API handler that returns a snapshot of every stored note through BaseHandler's Perform.
 */
using Melrinix.X.Common.RESTAPI.Handlers;
using Microsoft.AspNetCore.Http;

namespace Melrinix.X.Example
{
	public class NotesHandler : BaseHandler
	{
		public static IResult List(NoteStore store)
		{
			return Perform(() => Results.Ok(store.All()));
		}
	}
}
