/*
 * Carries a typed API response with its HTTP status, category, error text and auxiliary message
 * fields.
 */
using System.Net;

namespace MinoVan.Client.App.Services
{
    public class ApiResult<T>
    {
        public T Result { get; set; }

        public string TokenInf { get; set; }

        public string ResetPasswordMessage { get; set; }

        public string ChangePasswordMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public ResponseCategory ResponseCategory { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Depends only on ResponseCategory; StatusCode is not consulted.
        /// </summary>
        public bool IsSuccessful => ResponseCategory == ResponseCategory.Success;
    }
}
