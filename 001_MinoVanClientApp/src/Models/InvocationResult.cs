/*
 * Builds the function name and argument list sent back for an invocation. The function name
 * defaults to returnValues unless one is passed in.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace MinoVan.Client.App.Models
{
    public class InvocationResult
    {
        public InvocationResult(Callback callback, params string[] results)
        {
            FuncName = "returnValues";
            setVariables(callback.Name, results);
        }

        public InvocationResult(string funcName, Callback callback, params string[] results)
        {
            FuncName = funcName;
            setVariables(callback.Name, results);
        }

        /// <summary>
        /// Error form: the arguments are the callback name, the error object's JSON text and the
        /// original payload.
        /// </summary>
        public InvocationResult(Callback callback, JToken errorObject, string originalPayload)
        {
            FuncName = "returnValues";
            List<string> args = new List<string>() { callback.Name, errorObject.ToString(), originalPayload };
            ReturnArgs = args;            
        }

        public string FuncName { get; set; }
        public IEnumerable<string> ReturnArgs { get; set; }

        private void setVariables(string callback, params string[] results)
        {
            // The success form puts the text null in the error slot, so callback "cb" with results
            // "a" and "b" yields ["cb", "null", "a", "b"]. Every constructor reads callback.Name,
            // so each needs a non-null callback.
            List<string> args = new List<string>() { callback, "null" };
            args.AddRange(results);
            ReturnArgs = args;
        }
    }
}
