/*
 * Wraps a native Facebook binding for login and for fetching the player's own profile and friend
 * list, which can also be reported to the game server. Each request subscribes handlers to
 * FacebookManager's static events just before calling FacebookBinding. Every success and failure
 * handler removes both handlers of its pair, so each subscription serves one request. Friend
 * loading is a chain: GetFriends asks for the user's own profile, and that reply sets uid and
 * alias and then asks for friends. The gettingFriends flag blocks overlapping chains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

namespace Data
{
	public class Facebook
	{
		
		public enum State
		{
			None,
			Logining,
			Logined,
			Failed
		}
		
		public delegate void Callback ();
		
		public State state;
		public string uid = string.Empty;
		public string alias = string.Empty;
		/// <summary>
		/// Invoked once by whichever login handler runs first, then cleared. It receives no result,
		/// so callers read state or Logined to tell success from failure.
		/// </summary>
		Callback loginCallback;
		public Dictionary<string, string> friends = new Dictionary<string, string> ();
		/// <summary>
		/// True from GetFriends until the chain ends on any path, so a second GetFriends call in
		/// that span is ignored.
		/// </summary>
		bool gettingFriends = false;
		bool syncFriends = false;
		
		public Facebook ()
		{
			FacebookBinding.init("FACEBOOK_APP_ID");
			Debug.Log("FacebookManager:"+FacebookBinding.isLoggedIn());
			// A session the binding still holds counts as logged in without a call to Login.
			if(FacebookBinding.isLoggedIn()){
				state = State.Logined;
			}
		}
		public bool Logined {
			get {
				return this.state == State.Logined;
			}
		}
		
		
		
		public void Login (Callback callback)
		{
			
			// A repeated call while a login is pending is ignored and does not replace the stored
			// callback; from None, Logined or Failed a new login starts.
			if (this.state != State.Logining) {
				this.loginCallback = callback;
				FacebookManager.onLoginSucess += FacebookManager_onLoginSucess;
				FacebookManager.onLoginFailed += FacebookManager_onLoginFailed;
				this.state = State.Logining;
				FacebookBinding.login ();
			}
		}
		
		/// <summary>
		/// Removing handlers that were never added has no effect, so Logout can run from any state,
		/// including in the middle of a request.
		/// </summary>
		public void Logout ()
		{
			this.state = State.None;
			this.loginCallback = null;
			this.uid = string.Empty;
			this.alias = string.Empty;
			FacebookManager.onLoginSucess -= FacebookManager_onLoginSucess;
			FacebookManager.onLoginFailed -= FacebookManager_onLoginFailed;
			this.gettingFriends = false;
			FacebookManager.onGetMeSucess -= FacebookManager_onGetMeSucess;
			FacebookManager.onGetMeFailed -= FacebookManager_onGetMeFailed;
			FacebookManager.onGetFriendsSucess -= FacebookManager_onGetFriendsSucess;
			FacebookManager.onGetFriendsFailed -= FacebookManager_onGetFriendsFailed;
			FacebookBinding.logout();
		}
		
		void FacebookManager_onLoginSucess ()
		{
			FacebookManager.onLoginSucess -= FacebookManager_onLoginSucess;
			FacebookManager.onLoginFailed -= FacebookManager_onLoginFailed;
			this.state = State.Logined;
			if (this.loginCallback != null) {
				this.loginCallback ();
				this.loginCallback = null;
			}
		}
		
		void FacebookManager_onLoginFailed (string error)
		{
			FacebookManager.onLoginSucess -= FacebookManager_onLoginSucess;
			FacebookManager.onLoginFailed -= FacebookManager_onLoginFailed;
			this.state = State.Failed;
			if (this.loginCallback != null) {
				this.loginCallback ();
				this.loginCallback = null;
			}
		}
		
		/// <summary>
		/// Clears the friend map up front, so it stays empty or partial until the chain succeeds.
		/// syncFriends decides whether the finished list is also sent to the server.
		/// </summary>
		public void GetFriends (bool syncFriends)
		{
			
			if (!this.gettingFriends && this.Logined) {
				this.gettingFriends = true;
				this.syncFriends = syncFriends;
				this.friends.Clear ();
				FacebookManager.onGetMeSucess += FacebookManager_onGetMeSucess;
				FacebookManager.onGetMeFailed += FacebookManager_onGetMeFailed;
				FacebookBinding.getMe ();
			}	
		}
		
		
		
		void FacebookManager_onGetMeFailed (string error)
		{
			
			FacebookManager.onGetMeSucess -= FacebookManager_onGetMeSucess;
			FacebookManager.onGetMeFailed -= FacebookManager_onGetMeFailed;
			this.gettingFriends = false;
		}
		
		void FacebookManager_onGetMeSucess (string result)
		{
			
			FacebookManager.onGetMeSucess -= FacebookManager_onGetMeSucess;
			FacebookManager.onGetMeFailed -= FacebookManager_onGetMeFailed;
			try {
				
				// Expects an object with string id and name. A missing key or a non-string value
				// throws, which ends the chain here with gettingFriends reset.
				JsonData json = JsonMapper.ToObject (new JsonReader (result));
				this.uid = (string)json ["id"];
				this.alias = (string)json ["name"];
				
				FacebookManager.onGetFriendsSucess += FacebookManager_onGetFriendsSucess;
				FacebookManager.onGetFriendsFailed += FacebookManager_onGetFriendsFailed;
				FacebookBinding.getFriends ();
				
				
			} catch (Exception exc) {
				UnityEngine.Debug.Log (exc.ToString ());
				this.gettingFriends = false;
			}
		}
		
		void FacebookManager_onGetFriendsFailed (string error)
		{
			
			FacebookManager.onGetFriendsSucess -= FacebookManager_onGetFriendsSucess;
			FacebookManager.onGetFriendsFailed -= FacebookManager_onGetFriendsFailed;
			this.gettingFriends = false;
		}
		
		void FacebookManager_onGetFriendsSucess (string result)
		{
			
			FacebookManager.onGetFriendsSucess -= FacebookManager_onGetFriendsSucess;
			FacebookManager.onGetFriendsFailed -= FacebookManager_onGetFriendsFailed;
			this.gettingFriends = false;
			try {
				// Reads the data array; each friend's id keys its name, so a duplicate id keeps
				// the last name.
				JsonData friends = JsonMapper.ToObject (new JsonReader (result)) ["data"];		
				for (int i = 0; i < friends.Count; i++) {
					JsonData friend = friends [i];
					this.friends [(string)friend ["id"]] = (string)friend ["name"];
				}
				Debug.Log("facebook" + uid);
				if (this.syncFriends) {
					
					// Sent without the command lock, with the fields facebook, uid and the friend
					// ids joined by a bar; for ids 11 and 22 the last field is 11|22.
					// GameData.SendCmd drops the command unless the game session is logged in.
					GameData.gameData.SendCmd (
						GameCmd.My_SNSInfo, 
						false, 
						"facebook", this.uid, string.Join ("|", this.friends.Keys.ToArray ()));
					
				}
				
			} catch (Exception exc) {
				UnityEngine.Debug.Log (exc.ToString ());
			}
		}
	}
}
