/*
 * Keeps an account's username, password and uid in PlayerPrefs and signs up or signs in against an
 * HTTP endpoint through coroutines run on the CyleroBehaviour component taken from Game.game.
 * Register and both Login overloads stop every coroutine on that behaviour before starting their
 * own, so a pending request is abandoned. A successful registration chains straight into _Login
 * with the same credentials and callback. Only a successful login writes the credentials and uid
 * back and calls Save. state moves from Logining to Logined or Failed, and Logining blocks a
 * second login from starting.
 */
using System;
using System.Collections;
using Lib;
using LitJson;
using UnityEngine;

namespace Data
{
	public class Cylero
	{
		/// <summary>
		/// Each request picks one host at random with Random.Range(0, hosts.Length); the int
		/// overload excludes the upper bound, so either entry can be chosen.
		/// </summary>
		public readonly string[] hosts = new string[]{
			"c.gameaccounts.example",
			"c1.gameaccounts.example"
		};

		public enum State
		{
			None = 0,
			Logining,
			Logined,
			Failed
		}

		/// <summary>
		/// On success msg is null; on failure it holds the server's message or a fixed text, and it
		/// is null when Login(string,string,Callback) is refused because a login is already
		/// running.
		/// </summary>
		public delegate void Callback(bool sucess, string msg);

		public State state = State.None;

		public bool Logined{
			get{
				return state == State.Logined;
			}
		}
		
		public string uid = string.Empty;
		
		public string username = string.Empty;
		public string password = string.Empty;
		
		CyleroBehaviour behaviour;

		/// <summary>
		/// Game.game must already carry a CyleroBehaviour, since every request coroutine runs on
		/// it; Load then restores any saved credentials.
		/// </summary>
		public Cylero(){
			this.behaviour = Game.game.GetComponent<CyleroBehaviour>();
			Load();
		}

		public void Save(){
			PlayerPrefs.SetString("hf_username",username);
			PlayerPrefs.SetString("hf_password",password);
			PlayerPrefs.SetString("hf_uid",uid);
		}

		public void Load(){
			username = PlayerPrefs.GetString("hf_username",string.Empty);
			password = PlayerPrefs.GetString("hf_password",string.Empty);
			uid = PlayerPrefs.GetString("hf_uid",string.Empty);
		}
		
		public void Register(string username, string password, Callback callback){
			behaviour.StopAllCoroutines();
			behaviour.StartCoroutine(_Register(username,password,callback));
		}

		IEnumerator _Register(string username, string password, Callback callback){

			// The request is signed by hashing the action name, a seed in 1..32766 and the key,
			// and the seed goes out as s with the hash as v; for example, seed 42 hashes
			// "userregister42" followed by the key.
			int seed = UnityEngine.Random.Range(1,32767);
			string seedStr = seed.ToString();
			string key = "YOUR_SIGNING_KEY";
			string md5 = MD5.CalcMD5("userregister"+seedStr+key);
			
			// The braces of the JSON payload are written already escaped as %7B and %7D, and only
			// the body between them goes through EscapeURL.
			WWW http = new WWW("http://"+hosts[UnityEngine.Random.Range(0,hosts.Length)]+"/do.php?m=user&a=register&s="+seedStr+"&p=%7B"+ WWW.EscapeURL("\"uname\":\""+username+"\",\"upwd\":\""+password+"\",\"closegzip\":\"1\"")+"%7D"+"&v="+md5);
			
			yield return http;
			
			try{
				
				string localText = http.text;
				Debug.Log(localText);
				JsonData localJson = JsonMapper.ToObject(localText);
				
				int code = -1;
				// A negative code reports the server's message. A non-negative code with a
				// non-empty uid counts as registered. Any exception while reading or parsing the
				// reply falls to the catch, so the callback still hears of the failure.
				if(int.TryParse(localJson["code"].ToString(),out code)){
					if(code < 0){
						if(callback != null){
							callback(false,localJson["message"].ToString());
						}
					}else{
						string uid = localJson["uid"].ToString();
						if(!string.IsNullOrEmpty(uid)){
							// Login starts here without stopping other coroutines; if a login is
							// already running, none starts and this callback is not called.
							if(state != State.Logining){
								this.uid = string.Empty;
								this.state = State.Logining;
								behaviour.StartCoroutine(_Login(username,password,callback));
							}
						}else if(callback != null){
							callback(false,"Register failed!");
						}
					}
				}else if(callback != null){
					callback(false,"Register failed!");
				}
				
			}catch(Exception err){
				Debug.LogError(err);
				if(callback != null){
					callback(false,"Register failed!");
				}
			}
			
			http.Dispose();
		}

		/// <summary>
		/// Reuses the stored credentials and starts nothing if either is empty, though uid is still
		/// cleared. There is no callback, so callers watch state or Logined.
		/// </summary>
		public void Login(){
			if(state != State.Logining){
				this.uid = string.Empty;
				if(!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password)){
					state = State.Logining;
					behaviour.StopAllCoroutines();
					behaviour.StartCoroutine(_Login(username,password,null));
				}
			}
		}

		/// <summary>
		/// While a login is running, the call is refused at once with false and a null message
		/// instead of being queued.
		/// </summary>
		public void Login(string username, string password, Callback callback){
			if(state != State.Logining){

				this.uid = string.Empty;
				state = State.Logining;
				behaviour.StopAllCoroutines();
				behaviour.StartCoroutine(_Login(username,password,callback));
			}else if(callback != null){
				callback(false,null);
			}
		}

		IEnumerator _Login(string username, string password, Callback callback){
			
			int seed = UnityEngine.Random.Range(1,32767);
			string seedStr = seed.ToString();
			string key = "YOUR_SIGNING_KEY";
			// Same signing scheme as registration, with "userlogin" as the action name.
			string md5 = MD5.CalcMD5("userlogin"+seedStr+key);
			
			WWW http = new WWW("http://"+hosts[UnityEngine.Random.Range(0,hosts.Length)]+"/do.php?m=user&a=login&s="+seedStr+"&p=%7B"+WWW.EscapeURL("\"uname\":\""+username+"\",\"upwd\":\""+password+"\",\"platform\":\"IOS\",\"model\":\"3GS\",\"closegzip\":\"1\",\"source\":\"other\"")+"%7D"+"&v="+md5);
			
			yield return http;

			// msg is filled on each failure path and reported once in finally, so a given callback
			// is called exactly once, whether the reply succeeds, fails or throws.
			string msg = string.Empty;
			try{
				
				string localText = http.text;
				Debug.Log(localText);
				JsonData localJson = JsonMapper.ToObject(localText);
				
				
				int code = -1;
				if(int.TryParse(localJson["code"].ToString(),out code)){
					if(code < 0){
						state = State.Failed;
						msg = localJson["message"].ToString();
					}else{
						// The credentials passed in, not the stored ones, are kept and saved, and
						// only when the server returns a uid.
						string uid = localJson["uid"].ToString();
						if(!string.IsNullOrEmpty(uid)){
							this.username = username;
							this.password = password;
							this.uid = uid;
							Save();
							state = State.Logined;
						}else{
							state = State.Failed;
							msg = "Login failed!";
						}
					}
				}else{
					state = State.Failed;
					msg = "Login failed!";
				}
				
			}catch(Exception err){
				state = State.Failed;
				Debug.LogError(err);
				msg = "Login failed!";
			}finally{
				if (callback != null){
					if (Logined){
						callback(true,null);
					}else{
						callback(false,msg);
					}
				}
			}
			
			http.Dispose();
		}
	}
}
