/*
 * Describes a call to run: its type, function name, payload, and the callback for the result.
 */
namespace MinoVan.Client.App.Models
{
    public class Invocation
    {
        public string InvocationType { get; set; }
        public string FuncName { get; set; }
        public string Payload { get; set; }
        public Callback Callback { get; set; }

    }
}
