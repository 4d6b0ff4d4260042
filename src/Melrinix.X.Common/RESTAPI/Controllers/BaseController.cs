/*
 * Gives API controllers a shared way to run an action and turn any exception into an HTTP result
 * instead of letting it escape. Perform and PerformAsync log the failure with the delegate's
 * method name, then pick a response by exception type. A MelrinixException returns its own
 * Response object and status. A BadHttpRequestException becomes a problem result titled by status
 * code, and anything else goes through message checks to 403, 409 or 400.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Melrinix.X.Common.UserResponse.Exceptions;
using System;
using System.Threading.Tasks;

namespace Melrinix.X.Common.RESTAPI.Controllers
{
	[ApiController]
	[Produces("application/json")]
	[Consumes("application/json")]
	[ProducesResponseType(200)]
	[ProducesResponseType(400)]
	public abstract class BaseController : ControllerBase
	{
		protected readonly ILogger Logger;

		protected BaseController(ILogger logger)
		{
			Logger = logger;
		}

		/// <summary>
		/// The general Exception clause comes last so the two specific types are handled by their
		/// own response builders first.
		/// </summary>
		protected virtual ActionResult Perform(object param, Func<object, ActionResult> func)
		{
			try
			{
				return func.Invoke(param);
			}
			catch(MelrinixException ex)
			{
				Logger.LogError(ex, "Error performing action {action}", func.Method.Name);
				return GetMelrinixExceptionResponse(ex);
			}
			catch (BadHttpRequestException ex)
			{
				Logger.LogError(ex, "Error performing action {action}", func.Method.Name);
				return GetHttpExceptionResponse(ex);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error performing action {action}", func.Method.Name);
				return GetExceptionResponse(ex);
			}
		}

		protected virtual async Task<ActionResult> PerformAsync(Func<Task<ActionResult>> task)
		{
			try
			{
				return await task.Invoke()
						  .ConfigureAwait(false);
			}
			catch (MelrinixException ex)
			{
				Logger.LogError(ex, "Error performing action {action}", task.Method.Name);
				return GetMelrinixExceptionResponse(ex);
			}
			catch (BadHttpRequestException ex)
			{
				Logger.LogError(ex, "Error performing action {action}", task.Method.Name);
				return GetHttpExceptionResponse(ex);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error performing action {action}", task.Method.Name);
				return GetExceptionResponse(ex);
			}
		}

		/// <summary>
		/// Wraps the delegate with a null parameter so both synchronous overloads share one
		/// try/catch.
		/// </summary>
		protected virtual ActionResult Perform(Func<ActionResult> func)
		{
			return Perform(null, (_) => func.Invoke());
		}

		protected static ObjectResult GetMelrinixExceptionResponse(MelrinixException ex)
		{
			return new ObjectResult(ex.Response)
			{
				StatusCode = ex.Response.StatusCode,
				ContentTypes = { "application/json" }
			};
		}

		/// <summary>
		/// Codes other than 404, 401, 403 and 406 keep the exception's own status with the title
		/// Thrown exception, e.g. 400 or 413.
		/// </summary>
		protected virtual ObjectResult GetHttpExceptionResponse(BadHttpRequestException ex)
		{
			if (ex.StatusCode == 404)
			{
				return Problem(ex.Message, statusCode: 404, title: "Not found");
			}
			else if (ex.StatusCode == 401)
			{
				return Problem(ex.Message, statusCode: 401, title: "Unauthorized");
			}
			else if (ex.StatusCode == 403)
			{
				return Problem(ex.Message, statusCode: 403, title: "Forbidden");
			}
			else if (ex.StatusCode == 406)
			{
				return Problem(ex.Message, statusCode: 406, title: "Not Acceptable");
			}
			else
			{
				return Problem(ex.Message, statusCode: ex.StatusCode, title: "Thrown exception");
			}
		}

		protected virtual ObjectResult GetExceptionResponse(Exception ex)
		{
			var exMessage = ex.Message;
			if (exMessage.Contains("token was invalidated", StringComparison.OrdinalIgnoreCase))
			{
				return Problem(ex.Message, statusCode: 403, title: "Unauthorized");
			}
			// Matched by message prefix rather than type; such an exception becomes 409 instead of
			// the 400 default.
			if (exMessage.StartsWith("the database operation was expected to affect", StringComparison.OrdinalIgnoreCase))
			{
				return Problem(ex.Message, statusCode: 409, title: "Concurrency error");
			}

			if (ex.InnerException != null)
			{
				// Inner text is appended with no separator: outer Failed. with inner Timeout
				// yields Failed.Timeout.
				exMessage += ex.InnerException.Message;
			}

			return Problem(exMessage, statusCode: 400, title: "Error");
		}
	}
}
