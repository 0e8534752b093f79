// Stands in for the Android head project's login starter: the browser sign-in and the activity that receives its answer.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Views;
using Torronix.Apis.Security.OAuth2;
using Xamarin.Forms;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Does what the phone's browser does with the sign-in: opens the authorization page of the
    /// factory's PingFederate and follows its redirects until one leads to the app's redirect URI;
    /// that URI, with the code in it, goes to the login page's StartSession on the UI thread.
    /// </summary>
    public class LoginStarter : ILoginStarter
    {
        const int MaxRedirects = 10;

        /// <summary>
        /// The services the app handed to the phone with its last sign-in (null before one): the
        /// phone's own services use them where the app holds the only one, such as its dongle finder.
        /// </summary>
        public static IServiceFactory Factory { get; private set; }

        public void Login(IServiceFactory factory)
        {
            Factory = factory;
            var flow = factory.Authenticator.GetAuthenticationFlow(AuthenticationFlowType.AuthorizationCode);
            var request = new AuthenticationRequest(flow);
            Console.WriteLine("[browser] " + flow.AuthorizationUrl);
            Task.Run(async () =>
            {
                try
                {
                    var redirectUri = await FollowToRedirectUri(flow.AuthorizationUrl, factory.PingFederateConfig.RedirectUri);
                    if (redirectUri == null)
                    {
                        return;
                    }

                    SignInIntent.Data = redirectUri;
                    Device.BeginInvokeOnMainThread(() => FindLoginPage()?.StartSession(factory, redirectUri, request));
                }
                catch (Exception e)
                {
                    Console.WriteLine("[browser] " + e.Message);
                }
            });
        }

        /// <summary>
        /// The first redirect target that starts with the app's redirect URI, or null (after
        /// writing what the browser shows) when the sign-in stops at a page.
        /// </summary>
        static async Task<string> FollowToRedirectUri(string url, string appRedirectUri)
        {
            using (var handler = new HttpClientHandler { AllowAutoRedirect = false })
            using (var client = new HttpClient(handler))
            {
                var current = new Uri(url);
                for (var i = 0; i < MaxRedirects; i++)
                {
                    using (var response = await client.GetAsync(current))
                    {
                        var location = response.Headers.Location;
                        if ((int)response.StatusCode / 100 != 3 || location == null)
                        {
                            var body = await response.Content.ReadAsStringAsync();
                            Console.WriteLine("[browser] " + (int)response.StatusCode + " " + response.ReasonPhrase + ": " + body);
                            return null;
                        }

                        var target = location.IsAbsoluteUri ? location : new Uri(current, location);
                        if (target.OriginalString.StartsWith(appRedirectUri, StringComparison.Ordinal))
                        {
                            return target.OriginalString;
                        }

                        current = target;
                    }
                }

                Console.WriteLine("[browser] too many redirects from " + url);
                return null;
            }
        }

        static Login FindLoginPage()
        {
            var navigation = Application.Current.MainPage?.Navigation;
            return navigation?.NavigationStack.OfType<Login>().LastOrDefault() ?? Application.Current.MainPage as Login;
        }
    }
}
