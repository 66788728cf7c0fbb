/*
 * Wraps a typed payload with success and error details; Success starts as true until it is set
 * otherwise.
 */
namespace MinoVan.Client.App.Models
{
    public class JsonWrapper<T>
    {
        public JsonWrapper()
        {
            Success = true;
        }

        public T Content { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
    }
}
