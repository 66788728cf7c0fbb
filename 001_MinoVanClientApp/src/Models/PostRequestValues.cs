/*
 * Bundles a relative URL, a body object and four flags for a POST. The constructor sets all six
 * properties and every flag defaults to false, so new PostRequestValues(url, body) gives a request
 * with no flags set.
 */
namespace MinoVan.Client.App.Models
{
    public class PostRequestValues
    {
        public string RelativeUrl { get; set; }
        public object Content { get; set; }
        public bool ResetPassword { get; set; }
        public bool ChangePassword { get; set; }
        public bool SignOut { get; set; }

        public bool FailSilently { get; set; }


        public PostRequestValues(string relativeUrl, object content, bool resetPassword = false, bool changePassword = false, bool signOut = false, bool failSilently = false) {
            RelativeUrl = relativeUrl;
            Content = content;
            ResetPassword = resetPassword;
            ChangePassword = changePassword;
            SignOut = signOut;
            FailSilently = failSilently;
        }
    
    }


}
