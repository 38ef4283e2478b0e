/*
 * Restores a session. Without valid stored auth data it only configures the API client. An expired
 * token is swapped for a new one using the refresh token. A valid or refreshed token leads to
 * loading the user profile into secure settings and the current user. If the refresh returns null,
 * the old auth data stays and no profile is loaded.
 */
using Acr.UserDialogs;
using SydeLio.Models;
using SydeLio.State;
using SydeLio.Utils;
using System;
using System.Threading.Tasks;

namespace SydeLio.Services
{
	public class LoginService
	{
		private const string TAG = "LoginService";

		public static async Task DoGetUserDataCommand()
		{
			SelreVioApi.ConfigureClient();
			Log.Debug("LoginService Get user data");
			SecureSettings.UserData = await SelreVioApi.GetUserData();
			AppState.Instance.CurrentUser.SetModel(SecureSettings.UserData);
		}
		public static async Task CheckLogin()
		{
			Log.Debug($"{TAG} CheckLogin {SecureSettings.AuthData}");
			if (!SecureSettings.AuthData.IsValid())
			{
				Log.Debug("LoginService AuthData is null");
				SelreVioApi.ConfigureClient();
				return;
			}

			if (SecureSettings.AuthData.IsExpired())
			{
				Log.Debug("LoginService Access token expired, refreshing");
				var res = await SelreVioApi.GetRefreshToken(SecureSettings.AuthData.RefreshToken);
				if (res != null)
				{
					SecureSettings.AuthData = res;
					await DoGetUserDataCommand();
				}
			}
			else
			{
				Log.Debug("LoginService Access token valid");
				await DoGetUserDataCommand();
			}
		}
	}
}
