/*
 * Signs in to Twitter through TwitterBinding and loads friend ids and friend names. The
 * constructor initialises the binding, takes over an existing session and attaches the request
 * handlers for the object's lifetime, while the login handlers are attached only for each attempt.
 * Every request returns a key that is stored in requests with its type, and the shared handlers
 * act only on keys they find there, removing each one. Friend names load one user at a time:
 * _GetFriendDatas drains toLoad, and each reply, successful or not, asks for the next.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Lib;
using UnityEngine;
using System.Linq;

namespace Data
{
	public class Twitter
	{
		public enum State
		{
			None = 0,
			Logining,
			Logined,
			Failed
		}
		
		/// <summary>
		/// Carries no result; the caller reads state or Logined once it fires.
		/// </summary>
		public delegate void Callback();

		public State state = State.None;

		private Callback loginCallback;

		bool syncFriends = false;

		public Twitter()
		{
			TwitterBinding.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
			Debug.Log("TwitterManager:"+TwitterBinding.isLoggedIn());
			if (TwitterBinding.isLoggedIn()) {
				this.state = State.Logined;
				this.uid = TwitterBinding.getUserID ();
				this.alias = TwitterBinding.getUsername ();
			}
			// These stay attached after Logout, which only clears requests, so late replies find
			// no key and are ignored.
			TwitterManager.onRequestSucess += TwitterManager_onRequestSucess;
			TwitterManager.onRequestFailed += TwitterManager_onRequestFailed;
		}
		
		public bool Logined{
			get{
				return state == State.Logined;
			}
		}
		
		/// <summary>
		/// Ignored only while Logining, so a call from Logined starts a fresh login. A new call
		/// replaces any earlier loginCallback.
		/// </summary>
		public void Login(Callback callback){
			Debug.Log("TwitterLogin:"+state);
			if(state != State.Logining){
				this.loginCallback = callback;
				TwitterManager.onLoginSucess += TwitterManager_onLoginSucess;
				TwitterManager.onLoginFailed += TwitterManager_onLoginFailed;
				state = State.Logining;
				TwitterBinding.login();
			}
		}
		
		public void Logout(){
			this.state = State.None;
			this.loginCallback = null;
			this.uid = string.Empty;
			this.alias = string.Empty;
			
			TwitterManager.onLoginSucess -= TwitterManager_onLoginSucess;
			TwitterManager.onLoginFailed -= TwitterManager_onLoginFailed;

			this.requests.Clear ();
			TwitterBinding.logout ();
		}

		/// <summary>
		/// result is expected as "id|||name"; for example "12|||abc" gives uid "12" and alias
		/// "abc". An empty result, or fewer than two parts, ends in Failed.
		/// </summary>
		void TwitterManager_onLoginSucess (string result){
			TwitterManager.onLoginSucess -= TwitterManager_onLoginSucess;
			TwitterManager.onLoginFailed -= TwitterManager_onLoginFailed;

			if (string.IsNullOrEmpty (result)) {
				state = State.Failed;
				if(loginCallback != null){
					loginCallback();
					loginCallback = null;
				}
				return;
			}

			// Because empty entries are dropped, "|||abc" yields one part and the login fails.
			string[] infos = result.Split(new string[]{"|||"},StringSplitOptions.RemoveEmptyEntries);
			if(infos.Length < 2){
				state = State.Failed;
				if(loginCallback != null){
					loginCallback();
					loginCallback = null;
				}
				return;
			}

			this.uid = infos[0];
			this.alias = infos[1];
			Debug.Log("Twitter:"+this.uid+","+this.alias);
			state = State.Logined;
			if(loginCallback != null){
				loginCallback();
				loginCallback = null;
			}
		}
		
		void TwitterManager_onLoginFailed (string error){
			TwitterManager.onLoginSucess -= TwitterManager_onLoginSucess;
			TwitterManager.onLoginFailed -= TwitterManager_onLoginFailed;
			state = State.Failed;
			if(loginCallback != null){
				loginCallback();
				loginCallback = null;
			}
		}
		
		public string uid = string.Empty;
		public string alias = string.Empty;
		public string[] friendIds = new string[0];
		
		public Dictionary<string,string> friends = new Dictionary<string, string>();

		Dictionary<string,string> requests = new Dictionary<string, string> ();

		Queue<string> toLoad = new Queue<string> ();
		
		/// <summary>
		/// A failed friend-data request still moves on to the next queued id, so one failure does
		/// not stall the rest; a failed GetFriends is simply forgotten.
		/// </summary>
		void TwitterManager_onRequestFailed (string key, string result){
			string stype;
			if (requests.TryGetValue (key, out stype)) {
				requests.Remove(key);
				switch (stype) {
				case "GetFriendDatas":
					_GetFriendDatas();
					break;
				}
			}
		}
		
		void TwitterManager_onRequestSucess (string key, string result){
			string stype;
			if (requests.TryGetValue (key, out stype)) {
				requests.Remove(key);
				switch (stype) {
				case "GetFriends":
					try{

						HashSet<string> ids = new HashSet<string>();

						// The reply's root is expected to hold id children; the HashSet collapses
						// duplicates.
						XElement resultXml = XElement.Parse(result);
						foreach(XElement el in resultXml.Elements("id")){
							ids.Add(el.StringValue());
						}

						this.friendIds = ids.ToArray();

						if(this.syncFriends){

							Debug.Log("twitter: "+uid+"   "+string.Join("|",friendIds));

							GameData.gameData.SendCmd(GameCmd.My_SNSInfo, false, "twitter", uid, string.Join("|",friendIds));
						}
						
					}catch(Exception err){
						Debug.Log(err.ToString());
					}
					break;
				case "GetFriendDatas":
					try{
						XElement resultXml = XElement.Parse(result);
						// A missing id or screen_name element throws and is logged, and the next
						// queued id is still requested below.
						string id = resultXml.Element("id").StringValue();
						string name = resultXml.Element("screen_name").StringValue();
						Debug.Log("tt:"+id+","+name);
						this.friends[id] = name;
						
					}catch(Exception err){
						Debug.Log(err.ToString());
					}
					
					_GetFriendDatas();
					break;
				}
			}
		}
		
		/// <summary>
		/// There is no in-progress guard here: each call sends a new request, and every key is
		/// tracked.
		/// </summary>
		public void GetFriends(bool syncFriends){
			if(this.Logined){

				this.syncFriends = syncFriends;

				string requestKey = TwitterBinding.getFriendIds();
				this.requests [requestKey] = "GetFriends";
			}
		}
		
		/// <summary>
		/// The queue is rebuilt, so ids still waiting from an earlier call are dropped; ids already
		/// in friends are skipped.
		/// </summary>
		public void GetFriendDatas(string[] userIDs){
			if(this.Logined){
				toLoad.Clear();
				foreach(string userID in userIDs){
					if(!this.friends.ContainsKey(userID)){
						toLoad.Enqueue(userID);
					}
				}
				
				_GetFriendDatas();
			}
		}

		/// <summary>
		/// Known ids are skipped; with the queue [x, y] and x known, y is requested. The loop stops
		/// when the queue empties, so the id taken last is requested whether or not it is known.
		/// </summary>
		void _GetFriendDatas(){
			if(this.Logined && toLoad.Count > 0){

				string id = null;
				do{
					id = toLoad.Dequeue ();
				}while(this.friends.ContainsKey(id) && toLoad.Count > 0);
				
				// Only one request is sent per call; the next is started from the reply handler.
				if(!string.IsNullOrEmpty(id)){
					string requestKey = TwitterBinding.getUserInfo(id);
					this.requests [requestKey] = "GetFriendDatas";
				}
			}
		}
	}
}
