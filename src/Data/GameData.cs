/*
 * Holds the client's game session as a lazily created singleton and runs every HTTP exchange with
 * the game server through coroutines on a GameDataBehaviour. EnterGame posts login credentials
 * and, depending on the reply code, loads the user and environment data, asks for role creation or
 * selection, or reports failure; LoadGameWorldEnv and CreateUserRole are side requests in that
 * flow. Once logged in, Logic drives a heartbeat timer that sends My_Heart, and SendCmd posts
 * other commands, with replies parsed into userData and raised as events. The shared cmdLock
 * allows one locked request in flight, and SysError counts failures until a disconnect.
 */
namespace Data {
    using Core;
    using System;
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Linq;
    using Lib;
    using Lib.ZLib;
    using UnityEngine;

    public class GameData
    {
        private GameDataBehaviour behaviour;

        /// <summary>
        /// Separator placed between the string forms of a command's arguments before they are
        /// posted as the Data field.
        /// </summary>
        public const string SplitChar = "\x0014";
        private static GameData _gameData;
        public int HeartCount = 0;
        /// <summary>
        /// Heartbeat interval passed to Timer. It is clamped into 1000..10000 from the
        /// environment's ClientHeartTime, and 3000 is used when that value is 0.
        /// </summary>
        private int _HeartTime = 3000;
        /// <summary>
        /// Last HeartTime value copied from userData and sent with each command; it keeps the
        /// previous value when userData is null.
        /// </summary>
        private string _LastHeartSucc = string.Empty;
        public bool Logined;
        /// <summary>
        /// Set by EnterGame, LoadGameWorldEnv, CreateUserRole and locked SendCmd calls, and cleared
        /// when their reply arrives. While it is set, each of these returns at once without
        /// sending.
        /// </summary>
        public bool cmdLock;
        /// <summary>
        /// Set by Clear and reset by EnterGame. Coroutines check it after their request returns and
        /// skip handling the reply when it is set.
        /// </summary>
        private bool clearFlag;


        public string UserKey = string.Empty;
        public static EnvData _envData;
        /// <summary>
        /// _serverTime and localTime form a clock pair: ServerTime adds the local time elapsed
        /// since localTime to _serverTime.
        /// </summary>
        private DateTime _serverTime = DateTime.Now;
        private DateTime localTime = DateTime.Now;
        public string gameServer = "http://192.168.1.208/iPhone";
     
        /// <summary>
        /// The starting serial is random in 100000000..1000000000 and grows by one per GetSerialNO
        /// call.
        /// </summary>
        private int serialNO = 100000000 + Mathf.RoundToInt(UnityEngine.Random.value * 900000000f);
        /// <summary>
        /// Failure counter. Some error codes and unparseable replies raise it, and each successful
        /// reply lowers it by one; above 5 the session is treated as lost.
        /// </summary>
        public int SysError;
        private Timer _TimeDoHeart;
        public UserData userData;
        private DateTime _DoBeginHeartTime;

        /// <summary>
        /// Requires Game.game to carry a GameDataBehaviour, which hosts every coroutine this class
        /// starts.
        /// </summary>
        private GameData() {
            this.behaviour = Game.game.GetComponent<GameDataBehaviour>();
        }

        public static event GlobalEventHandler OnGameDataCreate;

        public event GameEventHandler OnEnterGameSucc;

        public event GameEventHandler OnEnterGameFail;

        public event GameEventHandler OnNeedCreateUserRole;

        public event GameEventHandler OnNeedSelectUserRole;

        public event GameEventHandler OnCreateUserRoleSucc;

        public event GameEventHandler OnCreateUserRoleFail;

        public event GameEventHandler OnDisconnect;

        public event GameEventHandler OnTimeHeart;

        public event GameEventHandler OnSendCmdReturn;

        public event GameEventHandler OnChatMessageRecv;

        public event GameEventHandler OnEventChange;

        public event GameEventHandler OnCityChanged;

        /// <summary>
        /// Creates the instance on first access, at startup or after Dispose, and raises
        /// OnGameDataCreate only on that creation.
        /// </summary>
        public static GameData gameData {
            get {
                if (_gameData == null) {
                    _gameData = new GameData();
                    if (OnGameDataCreate != null) {
                        OnGameDataCreate();
                    }
                }
                return _gameData;
            }
        }

        public static bool Valid {
            get {
                return (_gameData != null);
            }
        }

        /// <summary>
        /// Clear also nulls _gameData, so the next gameData access builds a fresh instance.
        /// </summary>
        public static void Dispose() {
            if (_gameData != null) {
                _gameData.Clear();
            }
            _gameData = null;
        }

        public EnvData envData {
            get {
                return _envData;
            }
        }

        /// <summary>
        /// Stops this instance's coroutines so pending requests deliver no replies, and drops the
        /// listed subscribers and session state. clearFlag is set so that any reply still handled
        /// sees the instance as cleared.
        /// </summary>
        private void Clear() {
            
            this.behaviour.StopAllCoroutines();
            this.OnEnterGameSucc = null;
            this.OnEnterGameFail = null;
            this.OnNeedCreateUserRole = null;
            this.OnNeedSelectUserRole = null;
            this.OnDisconnect = null;
            this.OnTimeHeart = null;
            this.OnSendCmdReturn = null;
            this.OnChatMessageRecv = null;
            this.OnEventChange = null;
            this.OnCityChanged = null;
            this.UserKey = string.Empty;
            this.Logined = false;
            this.HeartCount = 0;
            this.SysError = 0;
            this._LastHeartSucc = string.Empty;
            this._TimeDoHeart = null;
            this.cmdLock = false;
            this._waitCmd = null;
            this.userData = null;
            this.clearFlag = true;
            _gameData = null;
        }

        /// <summary>
        /// Returns the bytes produced by writing data through a ZOutputStream, or null if writing
        /// throws; every caller then falls back to the raw response bytes.
        /// </summary>
        private byte[] UnZip(byte[] data) {
          
            byte[] buffer = null;
            MemoryStream stream = new MemoryStream();
            ZOutputStream stream2 = new ZOutputStream(stream);
            try {
                stream2.Write(data, 0, data.Length);
                buffer = stream.ToArray();
            } catch (Exception) {
            }
            stream.Close();
            stream2.Close();
            return buffer;
        }

        public void LoadGameWorldEnv() {
           
            // Shares the session lock, so it does nothing while another locked request is pending.
            // EnterGame calls it only after releasing its own lock.
            if (this.cmdLock) {
                return;
            }
            this.cmdLock = true;
            this.behaviour.StartCoroutine(_LoadGameWorldEnv());
        }

        private IEnumerator _LoadGameWorldEnv() {

            WWWForm form = new WWWForm();
            form.headers.Add("pragma", "no-cache");
            form.AddField("0", 0);
            // Needs userData, because the request is built from userData.Race.
            WWW http = new WWW(this.gameServer + "/Env.ashx?class=" + userData.Race, form);
            yield return http;
            // The lock is released before parsing, so a failure below never leaves it held.
            cmdLock = false;
            if (!this.clearFlag) {
                try {
                    byte[] data = UnZip(http.bytes);
                    if (data == null) {
                        data = http.bytes;
                    }
                    string xml = Encoding.UTF8.GetString(data);
                    XElement env = XElement.Parse(xml).Element("Env");
                    // Reuses the existing EnvData object when there is one and parses the new
                    // element into it.
                    if (_envData == null) {
                        _envData = new EnvData(env);
                    } else {
                        _envData.Parse(env);
                    }
                    Debug.Log("LoadGameWorldEnvSucc");
                    int heartTime = _envData.Params.ClientHeartTime;
                    Debug.Log("envClientHeartTime=" + heartTime);
                    // Clamps the interval: 0 gives 3000, 500 or any negative value gives 1000,
                    // 25000 gives 10000, and 4000 stays 4000.
                    if (heartTime == 0) {
                        this._HeartTime = 3000;
                    } else if (heartTime < 1000) {
                        this._HeartTime = 1000;
                    } else if (heartTime > 10000) {
                        this._HeartTime = 10000;
                    } else {
                        this._HeartTime = heartTime;
                    }
                    Debug.Log("HeartTime=" + this._HeartTime);
                    this.Logined = true;
                    // A new Timer replaces any earlier one; Logic polls it to send heartbeats.
                    this._TimeDoHeart = new Timer(this._HeartTime);
                    this._TimeDoHeart.Start();
                    if (this.OnEnterGameSucc != null) {
                        this.OnEnterGameSucc(null);
                    }
                } catch (Exception exception) {
                    Debug.LogError(exception);
                    if (this.OnEnterGameFail != null) {
                        GameEventArgs _args = new GameEventArgs();
                        _args.message = "Login failed, please try again later.";
                        this.OnEnterGameFail(_args);
                    }
                }
            }
            http.Dispose();
            yield break;
        }

        public void EnterGame(string sid, string skey, string gid) {
            if (this.cmdLock) {
                return;
            }
            this.clearFlag = false;
            this.cmdLock = true;
            this.behaviour.StartCoroutine(_EnterGame(sid, skey, gid));
        }

        private IEnumerator _EnterGame(string sid, string skey, string gid) {
            // The cached environment version is read first and posted as EnvVer, telling the
            // server which Env the client already holds.
            string oldEnvVer = PlayerPrefs.GetString("EnvVer", string.Empty);
            WWWForm form = new WWWForm();
            form.headers.Add("pragma", "no-cache");
            form.AddField("sid", sid);
            form.AddField("skey", skey);
            form.AddField("gid", gid);
            // The signature is an MD5 over sid, skey and gid, followed by six lowercased
            // characters taken from index 1 of an MD5 of the same three values, plus a fixed
            // suffix.
            string sign = Lib.MD5.CalcMD5((sid + skey) + gid + Lib.MD5.CalcMD5(sid + skey + gid).Substring(1, 6).ToLower() + "SIGN_SALT_PLACEHOLDER");
            form.AddField("sign", sign);
            form.AddField("EnvVer", oldEnvVer);
            WWW http = new WWW(this.gameServer + "/iphonelogin.ashx", form);
            yield return http;
            this.cmdLock = false;
            if (!this.clearFlag) {
                try
                {
                    byte[] data = UnZip(http.bytes);
                    if (data == null){
                        data = http.bytes;
                    }
                    string xml = Encoding.UTF8.GetString(data);
                    XElement rs = XElement.Parse(xml);
                    string code = rs.Element("code").StringValue();
                    string userkey = rs.ElementOrDefault("UserKey").StringValue();
                    // The reply code picks the branch. A 0 with a non-empty UserKey enters the
                    // game, 1 asks for a new role, 3 offers role selection, and anything else,
                    // including 0 without a key, is reported as a failure.
                    if (code == "0" && userkey != string.Empty)
                    {
                        AccountData.userkey = userkey;
                        AccountData.username = rs.Element("UserName").StringValue();
                        XElement rsData = rs.Element("Data");

                        XElement userNode = rsData.Element("User");
                        if (userData == null)
                        {
                            this.userData = new UserData(userNode);
                        } else {
                            this.userData.Parse(userNode);
                        }
                        
                        // The server clock is adopted only when it differs from ServerTime by at
                        // least two whole seconds, because the seconds are truncated to int before
                        // the > 1 test; a 1.9 second gap is kept.
                        XElement time = userNode.ElementOrDefault("HeartTime");
                        if (time != null){
                            DateTime time2 = time.DateTimeValue();
                            TimeSpan span = this.ServerTime - time2;
                            if (Mathf.Abs((int) span.TotalSeconds) > 1) {
                                this._serverTime = time2;
                                this.localTime = DateTime.Now;
                            }
                        }
                        this.UserKey = userkey;
                        Debug.Log("UserName: " + this.userData.UserName);
                        Debug.Log("RoleName: " + this.userData.RoleName);
                        Debug.Log("LastLoginIP: " + this.userData.LastLoginIP);
                        Debug.Log("GameCenter: " + this.userData.GameCenterID);
                        Debug.Log("Facebook: " + this.userData.FacebookID);
                        Debug.Log("Twitter: " + this.userData.TwitterID);
                        XElement env = rsData.Element("Env");
                        // With no Env in the reply and no cached version, LoadGameWorldEnv fetches
                        // the full environment and finishes login itself. The lock was already
                        // released above, so that call is not blocked.
                        if ((env == null) && string.IsNullOrEmpty(oldEnvVer)){
                            this.LoadGameWorldEnv();
                        } else {
                            if (env == null){
                                // With no Env sent back, the in-memory data is kept if present;
                                // otherwise the copy saved in Env.xml is read.
                                if (_envData == null)
                                {
                                    try
                                    {
                                        _envData = new EnvData(XElement.Load(Application.persistentDataPath + "/Env.xml"));
                                    }
                                    catch
                                    {
                                        // Clearing EnvVer makes the next login send an empty
                                        // version. _envData stays null in this case, so the
                                        // heart-time read below throws and the outer catch reports
                                        // the failure.
                                        PlayerPrefs.SetString("EnvVer", string.Empty);
                                        PlayerPrefs.Save();
                                    }
                                }
                            }
                            else
                            {
                                if (_envData == null)
                                {
                                    _envData = new EnvData(env);
                                }
                                else
                                {
                                    _envData.Parse(env);
                                }
                                try
                                {
                                    // Caches the new Env and its version for later logins. A write
                                    // failure is ignored and only loses that cache.
                                    env.Save(Application.persistentDataPath + "/Env.xml");
                                    PlayerPrefs.SetString("EnvVer", _envData.Ver);
                                    PlayerPrefs.Save();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Same clamp as in _LoadGameWorldEnv: 0 gives 3000, values below 1000
                            // give 1000, values above 10000 give 10000.
                            int heartTime = _envData.Params.ClientHeartTime;
                            Debug.Log("envClientHeartTime=" + heartTime);
                            if (heartTime == 0) {
                                this._HeartTime = 3000;
                            } else if (heartTime < 1000) {
                                this._HeartTime = 1000;
                            } else if (heartTime > 10000) {
                                this._HeartTime = 10000;
                            } else {
                                this._HeartTime = heartTime;
                            }
                            this.Logined = true;
                            this._TimeDoHeart = new Timer(this._HeartTime);
                            this._TimeDoHeart.Start();
                            if (this.OnEnterGameSucc != null) {
                                this.OnEnterGameSucc(null);
                            }
                        }
                    } else if (code == "1") {
                        // Code 1 means the account has no role yet; the account key and name are
                        // kept for the role-creation step.
                        AccountData.userkey = userkey;
                        AccountData.username = rs.Element("UserName").StringValue();
                        if (this.OnNeedCreateUserRole != null) {
                            this.OnNeedCreateUserRole(null);
                        }
                    } else if (code == "3") {
                        if (this.OnNeedSelectUserRole != null) {
                            GameEventArgs _args = new GameEventArgs();
                            // Passes the reply's Data element to the listener unchanged.
                            _args.data = rs.Element("Data");
                            this.OnNeedSelectUserRole(_args);
                        }
                    } else {
                        Debug.Log("Login Fail");
                        this.Logined = false;
                        if (this.OnEnterGameFail != null) {
                            GameEventArgs _args = new GameEventArgs();
                            _args.code = code;
                            _args.message = rs.Element("Message").StringValue();
                            _args.data = rs.Element("Data");
                            this.OnEnterGameFail(_args);
                        }
                    }
                }
                catch (Exception exception) {
                    // Any parse error or missing element ends here and is reported as a connection
                    // failure.
                    Debug.LogError(exception);
                    if (this.OnEnterGameFail != null) {
                        GameEventArgs _args = new GameEventArgs();
                        _args.message = "Can't connect to Server!";
                        this.OnEnterGameFail(_args);
                    }
                }
            }
            http.Dispose();
            yield break;
        }

        public void CreateUserRole(string username, string loginkey, string RoleName, string CityName, int RoleClass) {
            if (this.cmdLock) {
                return;
            }
            this.cmdLock = true;
            this.behaviour.StartCoroutine(_CreateUserRole(username, loginkey, RoleName, CityName, RoleClass));
        }

        private IEnumerator _CreateUserRole(string username, string loginkey, string RoleName, string CityName, int RoleClass) {
            WWWForm form = new WWWForm();
            form.headers.Add("pragma", "no-cache");
            form.AddField("UserName", username);
            form.AddField("LoginKey", loginkey);
            form.AddField("RoleName", RoleName);
            form.AddField("CityName", CityName);
            form.AddField("RoleClass", RoleClass);
            // RoleSex is always posted as 0.
            form.AddField("RoleSex", 0);

            WWW http = new WWW(this.gameServer + "/CreateRole.ashx", form);
            yield return http;
            this.cmdLock = false;
            if (!this.clearFlag) {
                try
                {
                    byte[] data = this.UnZip(http.bytes);
                    if (data == null)
                    {
                        data = http.bytes;
                    }
                    string xml = Encoding.UTF8.GetString(data);
                    Debug.Log(xml);
                    XElement rs = XElement.Parse(xml);
                    string code = rs.Element("code").StringValue();
                    if (code == "0")
                    {
                        if (this.OnCreateUserRoleSucc != null)
                        {
                            this.OnCreateUserRoleSucc(null);
                        }
                    }
                    else
                    {
                        // A refused role also marks the session as not logged in, and the whole
                        // reply element goes in data.
                        this.Logined = false;
                        GameEventArgs _args = new GameEventArgs();
                        _args.code = code;
                        _args.message = rs.Element("Message").StringValue();
                        _args.data = rs;
                        if (this.OnCreateUserRoleFail != null)
                        {
                            this.OnCreateUserRoleFail(_args);
                        }
                    }
                } catch (Exception exception) {
                    Debug.LogError(exception);
                    if (this.OnCreateUserRoleFail != null) {
                        GameEventArgs _args = new GameEventArgs();
                        _args.message = "Can't connect to Server!";
                        this.OnCreateUserRoleFail(_args);
                    }
                }
            }

            http.Dispose();
            yield break;
        }

        /// <summary>
        /// Returns the serial number used, or an empty string when the command is refused because
        /// of the lock or because the session has no login or user data. Every argument is turned
        /// into a string with ToString, so a null argument throws here.
        /// </summary>
        public string SendCmd(GameCmd cmd, bool useCmdLock, params object[] cmddatas) {
            Debug.Log(cmd.ToString());
            if (useCmdLock && this.cmdLock) {
                Debug.Log("wait for last cmd");
                return string.Empty;
            }
            if (this.Logined && (this.userData != null)) {
                string[] strs = new string[cmddatas.Length];
                int i = cmddatas.Length;
                // Fills strs back to front; the array order still matches cmddatas.
                while (--i >= 0) {
                    strs[i] = cmddatas[i].ToString();
                }
                string cmddata = string.Join(SplitChar, strs);
                string serialno = this.GetSerialNO();
                // Only a locked command records its serial in _waitCmd, so only its reply clears
                // cmdLock. Unlocked commands such as the heartbeat never release another command's
                // lock.
                if (useCmdLock) {
                    this.cmdLock = true;
                    this._waitCmd = serialno;
                    Debug.Log("lock: " + this._waitCmd);
                }
                this.behaviour.StartCoroutine(_SendCmd(cmd, cmddata, serialno));
                return serialno;
            }
            return string.Empty;
        }

        private string _waitCmd;
        /// <summary>
        /// Example: with _serverTime at 12:00:00 and localTime at 10:00:00, a read at local
        /// 10:00:05 gives 12:00:05.
        /// </summary>
        public DateTime ServerTime {
            get {
                return this._serverTime + (DateTime.Now - this.localTime);
            }
        }

        private IEnumerator _SendCmd(GameCmd cmd, string cmddata, string _serialno) {
            WWWForm form = new WWWForm();
            form.headers.Add("pragma", "no-cache");
            form.AddField("UserKey", this.UserKey);
            form.AddField("SerialNo", _serialno);
            if (this.userData != null) {
                this._LastHeartSucc = this.userData.HeartTime;
            }
            form.AddField("HeartTime", this._LastHeartSucc);
            form.AddField("Cmd", cmd.ToString());
            form.AddField("Data", cmddata);
            // UserKey needs at least seven characters, because its four characters from index 3
            // start the check field C. C is the lowercase MD5 hex of that slice, the command name,
            // the data and the serial.
            form.AddField("C", EncryptMD5(this.UserKey.Substring(3, 4) + cmd + cmddata + _serialno));
            WWW http = new WWW(this.gameServer + "/ExecCmd.ashx", form);
            yield return http;
            GameEventArgs args = new GameEventArgs();
            args.cmd = cmd;
            args.serialNo = _serialno;
            try {
                byte[] data = this.UnZip(http.bytes);
                if (data == null) {
                    data = http.bytes;
                }
                string xml = Encoding.UTF8.GetString(data);
                XElement rs = XElement.Parse(xml);
                XElement rsData = rs.Element("Data");
                string code = rs.ElementOrDefault("code").StringValue();
                args.code = code;
                args.data = rsData;
                // A reply with no code is reported as E00001 but does not raise SysError.
                if (string.IsNullOrEmpty(code)) {
                    args.code = "E00001";
                    args.message = "Invalid Return Format";
                } else if (code != "0") {
                    // E00001, E00005 and E00007 count toward SysError and keep the session;
                    // E00002, E00003, E00004 and E00006 end it; other non-zero codes do neither.
                    bool _IsHalt = false;
                    if (code == "E00001") {
                        _IsHalt = false;
                        this.SysError++;
                    } else if (code == "E00002") {
                        _IsHalt = true;
                    } else if (code == "E00003") {
                        _IsHalt = true;
                    } else if (code == "E00004") {
                        _IsHalt = true;
                    } else if (code == "E00005") {
                        _IsHalt = false;
                        this.SysError++;
                    } else if (code == "E00006") {
                        _IsHalt = true;
                    } else if (code == "E00007") {
                        _IsHalt = false;
                        this.SysError++;
                    }
                    args.message = rs.ElementOrDefault("Message").StringValue();
                    // OnDisconnect fires only on the first halt while logged in. The message is
                    // cleared afterwards, so the later OnSendCmdReturn carries none.
                    if (_IsHalt) {
                        if (this.Logined && (this.OnDisconnect != null)) {
                            this.OnDisconnect(args);
                        }
                        this.Logined = false;
                        args.message = null;
                    }
                } else {
                    string time = rs.ElementOrDefault("Time").StringValue();
                    if (!string.IsNullOrEmpty(time)) {
                        try {
                            DateTime _time = DateTime.Parse(time);
                            TimeSpan span = this.ServerTime - _time;
                            // Unlike at login, this compares milliseconds, so any gap above one
                            // second resyncs the clock.
                            if (Mathf.Abs((int) span.TotalMilliseconds) > 1000) {
                                this._serverTime = _time;
                                this.localTime = DateTime.Now;
                            }
                        } catch (Exception) {
                        }
                    }
                    switch (cmd) {
                        case GameCmd.My_Heart:
                            this.PostServerHeartData(rs);
                            if (this.OnTimeHeart != null) {
                                this.OnTimeHeart(args);
                            }
                            this.Chat_Read(rs);
                            // Nulling args keeps heartbeat replies out of OnSendCmdReturn; the
                            // heartbeat has its own OnTimeHeart.
                            args = null;
                            break;

                        default:
                            this.PostServerData(rs);                        
                            break;
                    }
                    // Each success cancels one counted error, so isolated errors fade while a run
                    // of them reaches the disconnect limit.
                    if (this.SysError > 0) {
                        this.SysError--;
                    }
                }
            } catch (Exception exception) {
                // A reply that cannot be parsed counts as an error. While still logged in,
                // My_AddPoint is resent with the same data and serial, and any other command is
                // replaced by My_FoceUpdate with a new serial.
                Debug.LogError(exception);
                this.SysError++;
                if (this.Logined && (this.userData != null)) {
                    if (cmd == GameCmd.My_AddPoint) {
                        this.behaviour.StartCoroutine(_SendCmd(cmd, cmddata, _serialno));
                    } else {
                        this.behaviour.StartCoroutine(_SendCmd(GameCmd.My_FoceUpdate, string.Empty, GetSerialNO()));
                    }
                }
                if (args != null) {
                    args.code = "error";
                    args.message = null;
                }
            } finally {
                // Unlocks only when this reply belongs to the command that took the lock.
                if (this._waitCmd == _serialno) {
                    this.cmdLock = false;
                    this._waitCmd = null;
                }
                // With SysError at 5, one more counted error makes 6 and triggers the disconnect,
                // reported as E00004.
                if (this.SysError > 5) {
                    args.code = "E00004";
                    args.message = "Lost connection from server!";
                    if (this.Logined && (this.OnDisconnect != null)) {
                        this.OnDisconnect(args);
                    }
                    this.Logined = false;
                    args.message = null;
                }
                if ((this.OnSendCmdReturn != null) && (args != null)) {
                    this.OnSendCmdReturn(args);
                }
            }
            http.Dispose();
            yield break;
        }

        /// <summary>
        /// Replies without Data or without Data/User leave userData untouched; otherwise User is
        /// parsed into the existing userData.
        /// </summary>
        private void PostServerData(XElement rs) {
            XElement data = rs.Element("Data");
            if (data == null) {
                return;
            }
            XElement user = data.Element("User");
            if (user == null) {
                return;
            }
            this.userData.Parse(user);
        }

        private void PostServerHeartData(XElement rs) {
            // Milliseconds since Logic started this heartbeat. A value of 350 gives speed level 3,
            // under 100 gives 5, and 1000 or more gives 1.
            int netSpeed = (int) (DateTime.Now - this._DoBeginHeartTime).TotalMilliseconds;
            if (netSpeed < 100) {
                this.userData.NetSpeedLevel = 5;
            } else if (netSpeed < 200) {
                this.userData.NetSpeedLevel = 4;
            } else if (netSpeed < 500) {
                this.userData.NetSpeedLevel = 3;
            } else if (netSpeed < 1000) {
                this.userData.NetSpeedLevel = 2;
            } else {
                this.userData.NetSpeedLevel = 1;
            }
            this.userData.NetSpeed = netSpeed;
            // OpenArena is read from every heartbeat reply into the shared environment parameters,
            // so envData must already exist.
            gameData.envData.Params.OpenArena = rs.ElementOrDefault("Data").ElementOrDefault("OpenArena").BooleanValue();
            XElement data = rs.Element("Data");
            XElement user = data.Element("User");
            if (user == null) {
                return;
            }
            this.userData.Parse(user);
            // An EventChange flag on the user node tells listeners through OnEventChange.
            bool eventChange = user.ElementOrDefault("EventChange").BooleanValue();
            if (eventChange && (this.OnEventChange != null)) {
                this.OnEventChange(null);
            }
        }

        private void Chat_Read(XElement rs)
        {
            // Builds args only when someone listens and the reply's Data holds a Chat element.
            if (this.OnChatMessageRecv != null) {
                XElement data = rs.ElementOrDefault("Data").Element("Chat");
                if (data != null) {
                    GameEventArgs _args = new GameEventArgs();
                    _args.data = data;
                    this.OnChatMessageRecv(_args);
                }
            }
        }

        /// <summary>
        /// Each call polls the timer. A heartbeat goes out only when the timer reports it due and
        /// the session is logged in, and the send time is recorded for the speed measure.
        /// Heartbeats never take cmdLock.
        /// </summary>
        public void Logic() {
            if ((this._TimeDoHeart != null) && this._TimeDoHeart.Logic() && this.Logined)
            {
                this.HeartCount++;
                this._DoBeginHeartTime = DateTime.Now;
                this.SendCmd(GameCmd.My_Heart, false, new object[0]);
            }
        }

        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of Str encoded with Charset; the dashes from
        /// BitConverter are stripped.
        /// </summary>
        public static string EncryptMD5(string Str, string Charset) {
            System.Security.Cryptography.MD5 md = new MD5CryptoServiceProvider();
            byte[] inputBytes = Encoding.GetEncoding(Charset).GetBytes(Str);
            byte[] hashBytes = md.ComputeHash(inputBytes);
            md.Clear();
            return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();
        }

        public static string EncryptMD5(string Str) {
            return EncryptMD5(Str, "UTF-8");
        }

        public string GetSerialNO() {
            // Post-increment: returns the current serial and then advances it, so consecutive
            // calls give n and n+1.
            return (this.serialNO++).ToString();
        }

        public void CityChanged(int cityID) {
            if (this.OnCityChanged != null) {
                GameEventArgs args = new GameEventArgs();
                // Carries cityID in extraData; with no subscribers nothing happens.
                args.extraData = cityID;
                this.OnCityChanged(args);
            }
        }
    }
}
