/*
 * Exception carrying a status code and message as an ErrorResponse, which the tests show served as
 * the error body.
 */
using Melrinix.X.Common.UserResponse.Models;
using System;

namespace Melrinix.X.Common.UserResponse.Exceptions
{
	public class MelrinixException : Exception
	{
		public ErrorResponse Response { get; }

		public MelrinixException(int statusCode, string message)
			: base(message)
		{
			Response = new ErrorResponse { StatusCode = statusCode, Message = message };
		}
	}
}
