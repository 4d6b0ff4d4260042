/*
 * Gives minimal-API handlers static wrappers that run a delegate and convert any exception into an
 * IResult. Unlike the controller base, it does not log and catches only Exception.
 * GetExceptionResponse then dispatches by type to the Melrinix, bad-request or generic response.
 */
using Microsoft.AspNetCore.Http;
using Melrinix.X.Common.UserResponse.Exceptions;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Melrinix.X.Common.RESTAPI.Handlers
{
	public abstract class BaseHandler
	{
		protected static IResult Perform(Func<IResult> action)
		{
			try
			{
				return action.Invoke();
			}
			catch (Exception ex)
			{
				return GetExceptionResponse(ex);
			}
		}

		protected static async Task<IResult> PerformAsync(Func<Task<IResult>> func)
		{
			try
			{
				return await func.Invoke()
					.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				return GetExceptionResponse(ex);
			}
		}

		protected static IResult GetMelrinixExceptionResponse(MelrinixException ex)
		{
			// Serializes the exception's Response with camelCase property names and uses its
			// StatusCode as the HTTP status.
			return Results.Json(ex.Response, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }, "application/json", ex.Response.StatusCode);
		}

		protected static IResult GetHttpExceptionResponse(BadHttpRequestException ex)
		{
			if (ex.StatusCode == 404)
			{
				return Results.Problem(ex.Message, statusCode: 404, title: "Not found");
			}
			else if (ex.StatusCode == 401)
			{
				return Results.Problem(ex.Message, statusCode: 401, title: "Unauthorized");
			}
			else if (ex.StatusCode == 403)
			{
				return Results.Problem(ex.Message, statusCode: 403, title: "Forbidden");
			}
			else if (ex.StatusCode == 406)
			{
				return Results.Problem(ex.Message, statusCode: 406, title: "Not Acceptable");
			}
			else
			{
				return Results.Problem(ex.Message, statusCode: ex.StatusCode, title: "Thrown exception");
			}
		}

		protected static IResult GetExceptionResponse(Exception ex)
		{
			if (ex is BadHttpRequestException httpEx)
			{
				return GetHttpExceptionResponse(httpEx);
			}

			if (ex is MelrinixException melrinixEx)
			{
				return GetMelrinixExceptionResponse(melrinixEx);
			}
			// There is no concurrency-message case here, so a message that maps to 409 in the
			// controller base ends up as 400 in this handler.
			var exMessage = ex.Message;
			if (exMessage.Contains("token was invalidated", StringComparison.OrdinalIgnoreCase))
			{
				return Results.Problem(ex.Message, statusCode: 403, title: "Unauthorized");
			}

			if (ex.InnerException != null)
			{
				// As in the controller base, the inner message is appended without a separator.
				exMessage += ex.InnerException.Message;
			}

			return Results.Problem(exMessage, statusCode: 400, title: "Error");
		}
	}
}
