/*
 * Logs a player in to a web service through Unity coroutines and keeps the returned token for
 * later calls. DoSerialFreeLogin starts LoginFlow, which picks a request type, runs Login, and
 * reports success or failure. Login serializes the request to JSON and sends it through Post. When
 * a response comes back, Login stores the token, its adjusted expiry, and the request and URL that
 * were used. Post sends the JSON body and adds the stored token when asked, first repeating the
 * stored login once the token has expired, and unwraps the GenericResponse envelope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Torletro.PlayerLogin
{
	public class PBEMLoginHelper : MonoBehaviour
	{
		/// <summary>
		/// Post sends this as the X-AUTH-TOKEN header; it stays empty until a Login gets a
		/// response.
		/// </summary>
		private string authToken = "";
		/// <summary>
		/// Set three minutes before the server's stated expiry; Post compares it with
		/// DateTime.UtcNow to decide whether to log in again before an authorized request.
		/// </summary>
		private DateTime authTokenExpirationDate;
		/// <summary>
		/// Kept together with loginUrlUsed so that Post can repeat the same login when the token
		/// runs out.
		/// </summary>
		private LoginQuery.LoginRequest loginRequestUsed;
		private string loginUrlUsed;

		public void DoSerialFreeLogin(string userName, string password, Action OnSucess, Action OnFail)
		{
			StartCoroutine(LoginFlow(userName, password, OnSucess, OnFail));
		}

		/// <summary>
		/// Failure reaches OnFail in two ways: error code 6 stops the flow at once, while any other
		/// error from the serial attempt falls back to one try without a serial.
		/// </summary>
		private IEnumerator LoginFlow(string userName, string password, Action OnSucess, Action OnFail)
		{
			bool loginHasError = false;
			bool badCredentials = false;
			bool noSerialLoginTried = false;
			string serial = "";
			LoginQuery.LoginResponse loginRes = null;

			if (!string.IsNullOrEmpty(serial))
			{
				LoginQuery.StandaloneLoginRequest reqWithSerial = new LoginQuery.StandaloneLoginRequest()
				{
					Login = userName,
					Password = password,
					SerialNum = serial
				};

				string url = "https://pbem.game-service.example/ws/swagger/#/authentication/authenticationLogin";

				yield return StartCoroutine(Login(url, reqWithSerial, delegate (LoginQuery.LoginResponse res)
				{
					loginRes = res;
				}, delegate (ErrorResponseMessage err)
				{
					if (err.ErrorCode == 6)
					{
						badCredentials = true;
					}

					loginHasError = true;
				}));
			}
			else
			{
				noSerialLoginTried = true;
				LoginQuery.LoginRequest reqNoSerial = new LoginQuery.LoginRequest()
				{
					Login = userName,
					Password = password
				};

				string url = "https://pbem.game-service.example/ws/swagger/#/authentication/authenticationLoginNoSerial";

				// Post calls both callbacks on failure, the error one first and then this one with
				// null, so loginRes ends up null and the flags hold the outcome.
				yield return StartCoroutine(Login(url, reqNoSerial, delegate (LoginQuery.LoginResponse res)
				{
					loginRes = res;
				}, delegate (ErrorResponseMessage err)
				{
					// Post can pass a null message when the HTTP call failed and the reply held no
					// server message, hence the null check.
					if (err != null && err.ErrorCode == 6)
					{
						badCredentials = true;
					}

					loginHasError = true;
				}));
			}

			if (badCredentials)
			{
				OnFail?.Invoke();
				yield break;
			}
			else if (loginHasError)
			{
				loginRes = null;
				// The no-serial request gets no second try; only a failed serial attempt falls
				// back to it.
				if (!noSerialLoginTried)
				{
					// Cleared so that the check below reflects only the result of the fallback
					// attempt.
					loginHasError = false;
					LoginQuery.LoginRequest reqNoSerial = new LoginQuery.LoginRequest()
					{
						Login = userName,
						Password = password
					};

					string url = "https://pbem.game-service.example/ws/swagger/#/authentication/authenticationLoginNoSerial";

					yield return StartCoroutine(Login(url, reqNoSerial, delegate (LoginQuery.LoginResponse res)
					{
						loginRes = res;
					}, delegate (ErrorResponseMessage err)
					{
						loginHasError = true;
					}));
				}

				if (loginHasError)
				{
					OnFail?.Invoke();
					yield break;
				}
			}

			// Reached when either attempt succeeded; Login has already stored the token by now.
			OnSucess?.Invoke();
		}

		public IEnumerator Login(string url, LoginQuery.LoginRequest req, Action<LoginQuery.LoginResponse> callback, Action<ErrorResponseMessage> errCallback)
		{
			string reqJson = JsonUtility.ToJson(req);
			byte[] reqData = Encoding.ASCII.GetBytes(reqJson);
			yield return StartCoroutine(this.Post<LoginQuery.LoginResponse>(url, reqData, false, delegate (LoginQuery.LoginResponse res)
			{
				if (res != null)
				{
					this.authToken = res.Token;
					DateTimeOffset dto;
					// Expects an offset timestamp such as 12:00:00+02:00; the stored expiry is its
					// clock time minus three minutes, 11:57:00, which leaves a margin before the
					// token lapses.
					if (DateTimeOffset.TryParseExact(res.ExpirationDate, "yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out dto))
					{
						this.authTokenExpirationDate = dto.DateTime.AddMinutes(-3.0);
					}
					else
					{
						// An expiry that cannot be parsed counts as already expired, so the next
						// authorized Post logs in again first.
						this.authTokenExpirationDate = DateTime.UtcNow;
					}
					this.loginRequestUsed = req;
					this.loginUrlUsed = url;
				}
				callback?.Invoke(res);
			}, errCallback));
		}

		private IEnumerator Post<T>(string url, byte[] body, bool addAuthToken, Action<T> responsCallback, Action<ErrorResponseMessage> errorCallback)
		{
			// The empty form body is replaced below by the raw JSON bytes whenever a body is
			// given.
			using (var request = UnityWebRequest.PostWwwForm(url, ""))
			{
				if (body != null)
				{
					request.uploadHandler = new UploadHandlerRaw(body);
				}

				request.timeout = 20;
				request.SetRequestHeader("content-type", "application/json");

				if (addAuthToken)
				{
					if (DateTime.UtcNow >= authTokenExpirationDate)
					{
						bool tokenRefreshEnded = false;
						bool tokenRefreshSuccess = false;
						loginRequestUsed.RefreshTokens(delegate (bool success)
						{
							tokenRefreshEnded = true;
							tokenRefreshSuccess = success;
						});

						// Waits at most five seconds of frame time for the refresh callback; if it
						// never arrives, tokenRefreshSuccess stays false and the request fails
						// with code -1.
						for (float waitTime = 0.0f; !tokenRefreshEnded && (waitTime < 5.0f); waitTime += Time.deltaTime)
						{
							yield return null;
						}

						if (tokenRefreshSuccess)
						{
							// Called with null callbacks because Login itself stores the new token
							// before the header is set below.
							yield return StartCoroutine(Login(loginUrlUsed, loginRequestUsed, null, null));
						}
						else
						{
							Debug.LogError("PLATFORMS TOKEN REFRESH FAILED FOR API: " + loginUrlUsed);
							errorCallback?.Invoke(new ErrorResponseMessage() { ErrorCode = -1 });
							responsCallback?.Invoke(default(T));
							yield break;
						}
					}

					request.SetRequestHeader("X-AUTH-TOKEN", authToken);
				}

				yield return request.SendWebRequest();

				if (request.isNetworkError)
				{
					Debug.LogError("PBEM NETWORK ERROR: " + url + " | " + request.error);
					errorCallback?.Invoke(new ErrorResponseMessage() { ErrorCode = -1 });
					responsCallback?.Invoke(default(T));
					yield break;
				}

				// Replies come wrapped in a Message/Result envelope; a nonzero ErrorCode marks a
				// server-side failure even when the HTTP status is fine.
				GenericResponse<T> res = JsonUtility.FromJson<GenericResponse<T>>(request.downloadHandler.text);

				if (request.isHttpError || (res != null && res.Message != null && res.Message.ErrorCode != 0))
				{
					Debug.LogError("PBEM NETWORK ERROR: " + url + " | " + request.error);
					if (res != null && res.Message != null && res.Message.ErrorCode != 0)
					{
						Debug.LogError(string.Format("PBEM SERVER ERROR: {0} | {1} | {2} | {3} | {4}", url, request.error,
							res.Message.ErrorCode, res.Message.ErrorComment, res.Message.DebugMessage));
					}
					// res may be null here, so errorCallback can receive null instead of a
					// message.
					errorCallback?.Invoke(res?.Message);
					responsCallback?.Invoke(default(T));
					yield break;
				}

				responsCallback?.Invoke(res.Result);
			}
		}

		[Serializable]
		public class GenericResponse<T>
		{
			public ErrorResponseMessage Message;
			public T Result;
		}

		[Serializable]
		public class ErrorResponseMessage
		{
			public int ErrorCode;
			public string ErrorComment;
			public string DebugMessage;
		}

		[Serializable]
		public class LoginQuery
		{
			[Serializable]
			public class LoginRequest
			{
				public string Login;
				public string Password;
				public int GameID = 209;
				public int OverrideGameID = 209;

				/// <summary>
				/// The base version reports success at once, so Post's wait loop ends immediately
				/// and the stored login is repeated.
				/// </summary>
				public virtual void RefreshTokens(Action<bool> successCallback)
				{
					successCallback.Invoke(true);
				}
			};

			[Serializable]
			public class StandaloneLoginRequest : LoginRequest
			{
				public string SerialNum;
			};

			[Serializable]
			public class LoginResponse
			{
				public string Token;
				public string ExpirationDate;
				public int UserID;
				public string Username;
				public bool IsAnonymous;
				public int RatingScore;
			};
		}
	}
}
