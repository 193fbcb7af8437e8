using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using LormeDor.Biometric.ApiClient.Models;
using Newtonsoft.Json.Linq;

namespace LormeDor.Biometric.ApiClient
{
	/// <summary>
	/// Хранит JWT каждого логина с его паролем (на каждый адрес сервера): отдаёт действующий токен доступа, обновляет
	/// истёкший через TokenRefresh, а когда истёк и токен обновления или обновление не удалось, получает новую пару через Token.
	/// </summary>
	public static class TokenStorage
	{
		private static readonly Dictionary<string, Token> _tokens = new Dictionary<string, Token>();
		private static readonly object _locker = new object();

		public static string GetToken(ApiClient client, string login, string pas)
		{
			var key = client.ServerAddress + "|" + login + "|" + pas;
			lock (_locker)
			{
				_tokens.TryGetValue(key, out var token);
				if (token != null && !IsExpired(token.Access))
					return token.Access;
				if (token != null && !IsExpired(token.Refresh))
				{
					try
					{
						token.Access = client.TokenRefresh(token.Refresh).Access;
						return token.Access;
					}
					catch (WebException)
					{
						// the refresh token was refused: a new pair is obtained below
					}
				}
				token = client.Token(new TokenUser { Login = login, Password = pas });
				_tokens[key] = token;
				return token.Access;
			}
		}

		/// <summary>
		/// A token is expired 30 s before its "exp" claim (seconds since 1970), so it does not run out on the way.
		/// </summary>
		private static bool IsExpired(string jwt)
		{
			var parts = jwt?.Split('.');
			if (parts == null || parts.Length < 2)
				return true;
			var payload = parts[1].Replace('-', '+').Replace('_', '/');
			payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
			var exp = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["exp"];
			return exp != null && DateTimeOffset.FromUnixTimeSeconds((long)exp) <= DateTimeOffset.UtcNow.AddSeconds(30);
		}
	}
}
