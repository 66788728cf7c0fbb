/*
 * Wraps the account endpoints for password reset, password change, sign-out and token
 * verification, each sent through the inherited PostRequest or GetRequest helpers. Password reset
 * and change show localized alerts on the main page and return whether the server answered 200 OK.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Models.Shared.Enums;
using Microsoft.Identity.Client;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinoVan.Client.App.Services
{
   public class LoginService : MinoVanService
    {
        

        private string _resetPasswordUrl = $"/api/1.2.0/account/resetpassword";
        private string _changePasswordUrl = $"/api/1.2.0/account/changepassword";
        /// <summary>
        /// The app version and device type are read when each LoginService is created and fixed
        /// into this query string for that instance.
        /// </summary>
        private string _verifyOAuthToken = $"/api/1.2.0/account/verifyoauthtoken?versionNumber={MinoVanContext.Instance.APP_VERSION}&deviceType={MinoVanContext.Instance.DeviceType}";
        private string _signOutUrl = $"/api/1.2.0/account/signout";

       

        public LoginService()
        {
           
        }

        public async Task<bool> ResetPasswordByEmail(string email)
        {
            var resetEmail = new ResetEmail()
            {
                Email = email

            };

            var resultData = await PostRequest<string>(new PostRequestValues(_resetPasswordUrl, resetEmail,true));

            // Any response other than 200 OK, including no response at all, returns false without
            // showing an alert.
            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                await Application.Current.MainPage.DisplayAlert(Helpers.Localization.Localize("ALERTS_HEADERSUCCESS"), Helpers.Localization.Localize("ALERTS_PASSWORDSEND"), Helpers.Localization.Localize("BUTTON_OK"));
                return true;
            }

            return false;
        }


        public async Task<bool> ChangeUserPassword(ChangePassword changePasswordItem)
        {
            var resultData = await PostRequest<string>(new PostRequestValues(_changePasswordUrl,changePasswordItem, false, true));

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                await Application.Current.MainPage.DisplayAlert(Helpers.Localization.Localize("ALERTS_HEADERSUCCESS"), Helpers.Localization.Localize("ALERTS_PASSWORDCHANGED"), Helpers.Localization.Localize("BUTTON_OK"));
                return true;
            }

            // Reached on any non-OK outcome; the alert body is the server's password-change
            // message, or null when there was no response.
            await Application.Current.MainPage.DisplayAlert(Helpers.Localization.Localize("ALERTS_HEADER"), resultData?.ChangePasswordMessage, Helpers.Localization.Localize("BUTTON_OK"));

            return false;
        }


        public async Task SignOutUser()
        {
            // Posts an empty string as the body; the method completes the same way whether or not
            // the server answers 200 OK.
            var resultData = await PostRequest<string>(new PostRequestValues(_signOutUrl, "", false, false, true));

            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {

            }
            else
            {

            }

        }

        public async Task<bool> VerfiyOauthToken()
        {
            var resultData = await GetRequest<VerfiyOauthToken>(_verifyOAuthToken);

            // Only the status code decides the result; the deserialized body is not inspected.
            if (resultData != null && resultData.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

    }
}
