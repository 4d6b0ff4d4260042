/*
 * Error body with a status code and a message, serialized camelCase.
 */
namespace Melrinix.X.Common.UserResponse.Models
{
	public class ErrorResponse
	{
		public int StatusCode { get; set; }

		public string Message { get; set; }
	}
}
