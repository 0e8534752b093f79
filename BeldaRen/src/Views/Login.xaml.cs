/*
 * Runs the login page. The user-id button sends the typed id to a login service and reads the
 * reply: it either shows an error banner, or stores the returned token and user fields on App,
 * downloads reference data, caches some of it locally and builds a service factory. LaunchApp asks
 * that factory's authenticator whether a session already exists. If none exists it hands off to
 * the login starter, and StartSession later completes that sign-in. Both paths end in
 * NavigateToVehicleConnectionPage, which swaps the main page for the menu. The Working flag and
 * the alert/txt banner are page state that each path clears on finish or failure.
 */
using Acr.UserDialogs;
using BeldaRen.Converters;
using BeldaRen.Factory;
using BeldaRen.Interfaces;
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.View.BS6.TestRoutins.FanSpeedTest_OBDII;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.OAuth2;
using Torronix.Apis.Security.Users;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using BeldaRen.Model;
using BeldaRen.View.Menu;

namespace BeldaRen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : BasePage
	{
		/// <summary>
		/// Passed to ServiceFactory.Create, so every factory this page builds targets this
		/// environment.
		/// </summary>
		private const Env Environment = Env.Prod;

		private readonly IJwtStorage jwtStorage;
		private readonly Torronix.Apis.Security.IDeviceIdReader deviceIdReader;
		private readonly ILoginStarter loginStarter;
		private readonly ILog log;
		readonly ILogFile app_log;
		/// <summary>
		/// One instance is shared by the login call and all the data downloads below.
		/// </summary>
		private readonly ApiServices services = new ApiServices();

		public Login(IJwtStorage jwtStorage, Torronix.Apis.Security.IDeviceIdReader deviceIdReader, ILoginStarter loginStarter, ILog log)
		{
			InitializeComponent();
			this.jwtStorage = jwtStorage;
			this.deviceIdReader = deviceIdReader;
			this.loginStarter = loginStarter;
			this.log = log;
			app_log = DependencyService.Get<ILogFile>();
			// Runs each time the page is constructed, with a 12-hour timestamp.
			app_log.success($"{DateTime.Now:dd/MM/yyyy hh:mm tt}", "Success", "User Logged in from BeldaRen", "Login Page");
		}

		

		/// <summary>
		/// Callers don't await this async void method, so both stages catch their own exceptions. A
		/// failure inside IsLoggedIn counts as not logged in, which routes to the login starter
		/// instead of the error banner.
		/// </summary>
		private async void LaunchApp(IServiceFactory factory)
		{
			bool isLoggedIn;

			try
			{
				factory.Log.Info(WorkingStatusText);
				isLoggedIn = await factory.Authenticator.IsLoggedIn();
			}
			catch (Exception e)
			{
				factory.Log.Error("Error while logging in:\n " + e.Message);
				isLoggedIn = false;
			}

			try
			{
				if (!isLoggedIn)
				{
					// The sign-in result comes back later through StartSession, so the busy state
					// is cleared here.
					loginStarter.Login(factory);
					Working = false;
					return;
				}

				factory.Log.Info("Successfully logged");
				await NavigateToVehicleConnectionPage(factory);
				Working = false;
			}
			catch (Exception e)
			{
				Working = false;
				factory.Log.Error("Error while launching app:\n " + e.Message);
				alert.IsVisible = true;
				txt.Text = e.Message;
			}
		}

		/// <summary>
		/// On failure a placeholder user is assigned and the banner is shown, and the page stays on
		/// login.
		/// </summary>
		private async Task NavigateToVehicleConnectionPage(IServiceFactory factory)
		{
			try
			{
				user = await factory.Authenticator.GetCurrentUser();

				// App.UserId is set before the menu view is built, so that view and later pages
				// can read it.
				App.UserId = user.UserId;
				var username = user.Username;

				Application.Current.MainPage = new NavigationPage(new View.Menu.MasterDetailView(jwtStorage, deviceIdReader, log, loginStarter, factory, user, "Normal"));

				Working = false;
			}
			catch (Exception ex)
			{
				user = new Torronix.Apis.Security.Users.User { UserId = "M100000", Username = "Unknown User" };
				var str = JsonConvert.SerializeObject(ex);
				Working = false;

				alert.IsVisible = true;
				txt.Text = "Unable to retrieve user info from central systems:\n" + ex.Message;

			}
		}

		/// <summary>
		/// Use to check the specific page
		/// </summary>
		public void SetManualPage()
		{
			Application.Current.MainPage = new NavigationPage(new FanSpeedTestRoutine_OBDII_Page(null, null, null, null, null, null, null));
		}
		#region Button Click
		private void BtnDev_OnClicked(object sender, EventArgs e)
		{
			// The work starts off the UI thread and then marshals back, because the controls and
			// MainPage must be changed on the main thread. The 200 ms delay lets the busy
			// indicator render first.
			Task.Run(async () =>
			{
				Working = true;
				WorkingStatusText = "Logging in...";
				await Task.Delay(200);
				Device.BeginInvokeOnMainThread(async () =>
				{
					try
					{
						// Without internet the page opens the menu directly, with a null factory
						// and whatever user the page currently holds.
						if (Connectivity.NetworkAccess == NetworkAccess.Internet)
						{
							TorronixUserModel model = new TorronixUserModel()
							{
								torronix_id = txtUserId.Text
							};
							string strUserJson = await services.TorronixLogin(model);
							// An empty reply goes straight to the factory/authenticator flow.
							// "Invalid" is tested before "error", so a reply containing both words
							// shows the invalid-id message.
							if (string.IsNullOrWhiteSpace(strUserJson))
							{
								var factory = CreateServiceFactory();
								LaunchApp(factory);
							}
							else if (strUserJson.Contains("Invalid"))
							{
								Working = false;
								alert.IsVisible = true;
								txt.Text = "Invalid user i'd. Kindly fill correct i'd or contact Lanbetia Admin.";
							}
							else if (strUserJson.Contains("error"))
							{
								Working = false;
								alert.IsVisible = true;
								txt.Text = strUserJson;
							}
							else
							{
								var userRes = Newtonsoft.Json.JsonConvert.DeserializeObject<UserResModel>(strUserJson);
								// If deserialization yields null, the App fields keep their
								// earlier values and the downloads below still use the old
								// App.JwtToken.
								if (userRes != null)
								{
									App.JwtToken = userRes.token;
									App.user_id = userRes.id;
									App.workshop_id = userRes.workshop_id;
									App.user_m_id = userRes.user_m_id;
									App.UserContactNo = userRes.mobile;
								}

								// Each download is awaited in turn with the token just stored.
								await services.GetJobCard(App.JwtToken);
								await services.GetModel(App.JwtToken);
								await services.GetDTC(App.JwtToken);
								await services.GetPID(App.JwtToken);

								// The returned booleans are ignored. Failures surface only through
								// these methods' own dialogs, and login continues regardless.
								await UpdateVehicleParametersToLocal();
								await UpdateBAPreconditionToLocal();

								var factory = CreateServiceFactory();
								LaunchApp(factory);
							}
						}
						else
						{
							Application.Current.MainPage = new NavigationPage(new MasterDetailView(jwtStorage, deviceIdReader, log, loginStarter, null, user, "Normal"));
						}
					}
					catch (System.Exception ex)
					{
						Working = false;
						await DisplayAlert("Alert", ex.Message + "\n" + "\n" + ex.StackTrace, "OK");
					}
				});
			});
		}

		/// <summary>
		/// Get Vehicle Parameters and update offline
		/// </summary>
		/// <returns></returns>
		public async Task<bool> UpdateVehicleParametersToLocal()
		{
			try
			{
				bool isUpdated = false;
				VehicleParaRootModel result = await services.GetVehicleParameters();
				// Only the exact text "success" counts. Any other message is shown in a dialog and
				// false is returned. A null result throws and ends in the exception dialog.
				if (result.message == "success")
				{
					string strJson = JsonConvert.SerializeObject(result);
					// Each successful call overwrites the cached entry under this key.
					await DependencyService.Get<ISaveLocalData>().SaveData("VehicleParameters_LocalList", strJson);
					isUpdated = true;
				}
				else
				{
					await UserDialogs.Instance.AlertAsync(result.message, "Error in Saving Vehicle Parameters Data", "OK");
					isUpdated = false;
				}
				return isUpdated;
			}
			catch (Exception ex)
			{
				await UserDialogs.Instance.AlertAsync(ex.Message, "Exception in Saving Vehicle Parameters Data", "OK");
				return false;
			}
		}

		/// <summary>
		/// Get BA Precondition and update offline
		/// </summary>
		public async Task<bool> UpdateBAPreconditionToLocal()
		{
			try
			{
				bool isUpdated = false;
				// Downloads only when nothing is cached under this key. Once data is stored, later
				// logins return true without refreshing it.
				if (string.IsNullOrEmpty(DependencyService.Get<ISaveLocalData>().GetData("BAPrecondition_LocalList")))
				{
					BAPreCondModel result = await services.GetBAPrecondition();
					if (result.message == "success")
					{
						string strJson = JsonConvert.SerializeObject(result);
						await DependencyService.Get<ISaveLocalData>().SaveData("BAPrecondition_LocalList", strJson);
						isUpdated = true;
					}
					else
					{
						await UserDialogs.Instance.AlertAsync(result.message, "Error in Saving BA Precondition Data", "OK");
						isUpdated = false;
					}
					return isUpdated;
				}
				else
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				await UserDialogs.Instance.AlertAsync(ex.Message, "Exception in Saving BA Precondition Data", "OK");
				return false;
			}
		}

		private IServiceFactory CreateServiceFactory()
		{
			return Factory.ServiceFactory.Create(Environment, jwtStorage, deviceIdReader, log);
		}

		private void BtnQa_Clicked(object sender, EventArgs e)
		{
		}

		private async void BtnProd_Clicked(object sender, EventArgs e)
		{
			await DisplayAlert("PROD not available", "Contact administrator for PROD credentials.", "OK");
		}

		public void StartSession(IServiceFactory factory, string redirectUri, AuthenticationRequest request)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					// Only a redirect containing the configured redirect URI is accepted. A null
					// or other value throws, which reaches the same catch that logs the error and
					// clears Working.
					if (redirectUri != null && redirectUri.Contains(factory.PingFederateConfig.RedirectUri))
					{
						Working = true;
						WorkingStatusText = "Logging in...";
						await Task.Delay(200);
						// Navigation happens only when the authenticator reports that the session
						// started.
						var startSessionSuccessful = await factory.Authenticator.StartSession(request, redirectUri);
						if (startSessionSuccessful)
						{
							await NavigateToVehicleConnectionPage(factory);
						}
					}
					else
					{
						throw new ArgumentOutOfRangeException("redirectUri", "Invalid authentication response received from PingFederate " + redirectUri + ".");
					}
				}
				catch (Exception ex)
				{
					Working = false;
					factory.Log.Error(ex.ToString());
				}
			});
		}

		private async void NeedHelpClicked(object sender, EventArgs e)
		{
			await Browser.OpenAsync("https://support-portal.example/login", BrowserLaunchMode.SystemPreferred);
		}

		private void OkClicked(object sender, EventArgs e)
		{
			grdNeedHelp.IsVisible = false;
		}

		async void BtnOk_Clicked(object sender, EventArgs e)
		{
			alert.IsVisible = false;
		}
		#endregion

	}
}
