/*
 * Signs the local player in to Game Center through GameCenterBinding and fetches friend ids and
 * friend data. Each operation attaches its success and failure handlers just before the native
 * call, and each handler detaches both, so a pair lives only for one pending request. The
 * gettingFriends and gettingFriendDatas flags stop overlapping requests, and both friend queries
 * need Logined. Friend ids can be sent to the game server with GameData.gameData.SendCmd, and
 * friend data is merged into friends.
 */
using System.Collections.Generic;
using Lib;
using LitJson;
using UnityEngine;
using System.Linq;

namespace Data
{
	public class GameCenter
	{
		public enum State
		{
			None = 0,
			Logining,
			Logined,
			Failed
		}

		public State state = State.None;
		
		public bool Logined{
			get{
				return state == State.Logined;
			}
		}
		
		public string uid = string.Empty;
		public string alias = string.Empty;
		public string[] friendIds = new string[0];
		
		public Dictionary<string, string> friends = new Dictionary<string, string>();

		bool gettingFriends = false;
		bool syncFriends = false;
		bool gettingFriendDatas = false;
		
		/// <summary>
		/// state is set to Logining before the availability check, so it ends at Failed at once
		/// when the API is missing. Repeat calls while Logining are ignored, and no callback
		/// exists, so callers watch state.
		/// </summary>
		public void Login(){
			if(state != State.Logining){
				state = State.Logining;
				if (GameCenterBinding.isGameCenterAPIAvailable ()){
					GameCenterManager.onAuthenticateSucess += GameCenterManager_onAuthenticateSucess;
					GameCenterManager.onAuthenticateFailed += GameCenterManager_onAuthenticateFailed;
					GameCenterBinding.authenticateLocalPlayer ();
				}else{
					state = State.Failed;
				}
			}
		}

		void GameCenterManager_onAuthenticateFailed (string error){

			GameCenterManager.onAuthenticateSucess -= GameCenterManager_onAuthenticateSucess;
			GameCenterManager.onAuthenticateFailed -= GameCenterManager_onAuthenticateFailed;

			state = State.Failed;
		}

		/// <summary>
		/// The player id becomes uid, which is later sent as the account id when friends are
		/// synced.
		/// </summary>
		void GameCenterManager_onAuthenticateSucess (string playerID, string alias){

			GameCenterManager.onAuthenticateSucess -= GameCenterManager_onAuthenticateSucess;
			GameCenterManager.onAuthenticateFailed -= GameCenterManager_onAuthenticateFailed;

			state = State.Logined;
			uid = playerID;
			this.alias = alias;
		}
		
		/// <summary>
		/// syncFriends is kept in a field because the result arrives later in the success handler.
		/// The call is ignored while a retrieval is pending or when not logged in.
		/// </summary>
		public void GetFriends(bool syncFriends){
			if(!gettingFriends && this.Logined){
				
				gettingFriends = true;
				this.syncFriends = syncFriends;

				GameCenterManager.onRetrieveFriendsSucess += GameCenterManager_onRetrieveFriendsSucess;
				GameCenterManager.onRetrieveFriendsFailed += GameCenterManager_onRetrieveFriendsFailed;
				GameCenterBinding.retrieveFriends ();
			}
		}

		void GameCenterManager_onRetrieveFriendsFailed (string error){

			GameCenterManager.onRetrieveFriendsSucess -= GameCenterManager_onRetrieveFriendsSucess;
			GameCenterManager.onRetrieveFriendsFailed -= GameCenterManager_onRetrieveFriendsFailed;
			// Clearing the flag is what lets the next GetFriends go through after a failure.
			gettingFriends = false;
		}

		void GameCenterManager_onRetrieveFriendsSucess (string[] friendIds){

			GameCenterManager.onRetrieveFriendsSucess -= GameCenterManager_onRetrieveFriendsSucess;
			GameCenterManager.onRetrieveFriendsFailed -= GameCenterManager_onRetrieveFriendsFailed;

			gettingFriends = false;
			// Replaces the previous list as a whole rather than merging into it.
			this.friendIds = friendIds;
			
			Debug.Log("gamecenter"+uid);
			
			if(this.syncFriends){
				// Ids are joined with "|", so ["a","b"] is sent as "a|b".
				GameData.gameData.SendCmd(GameCmd.My_SNSInfo, false, "gamecenter", uid, string.Join("|",friendIds));
			}
		}
		
		public void GetFriendDatas(string[] friendIds){
			if(!gettingFriendDatas && this.Logined){

				gettingFriendDatas = true;

				GameCenterManager.onGetFriendDatasSucess += GameCenterManager_onGetFriendDatasSucess;
				GameCenterManager.onGetFriendDatasFailed += GameCenterManager_onGetFriendDatasFailed;
				GameCenterBinding.getFriendDatas (friendIds);
			}
		}

		void GameCenterManager_onGetFriendDatasFailed (string error){
			GameCenterManager.onGetFriendDatasSucess -= GameCenterManager_onGetFriendDatasSucess;
			GameCenterManager.onGetFriendDatasFailed -= GameCenterManager_onGetFriendDatasFailed;
			gettingFriendDatas = false;
		}

		void GameCenterManager_onGetFriendDatasSucess (Dictionary<string, string> friendDatas){

			GameCenterManager.onGetFriendDatasSucess -= GameCenterManager_onGetFriendDatasSucess;
			GameCenterManager.onGetFriendDatasFailed -= GameCenterManager_onGetFriendDatasFailed;

			gettingFriendDatas = false;

			// Merges by key: existing entries are overwritten and the others are kept, so friends
			// grows across calls.
			foreach(KeyValuePair<string, string> pair in friendDatas){
				friends[pair.Key] = pair.Value;
			}
		}
	}
}
