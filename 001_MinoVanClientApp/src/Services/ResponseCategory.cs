/*
 * Enumerates response categories numbered 0 to 7 in declaration order.
 */
namespace MinoVan.Client.App.Services
{
    public enum ResponseCategory
    {
        Unknown, //0
        Informational, //1
        Success, //2
        Redirected,  //3
        ClientError, //4
        ServerError, //5
        Conflict, //6
        /// <summary>
        /// Has no explicit value and so takes the implicit value 7.
        /// </summary>
        FriendlyError
    }
}
