/*
 * Runs the login flow as a small state machine driven from OnGUI. Buttons, popups, message-box
 * callbacks and GameData events only write nextState. The next OnGUI call copies it into curState,
 * runs that state's one-time _Init method, and then calls the current state's _Render method every
 * frame. Init starts two background downloads that refresh the cached server list and notice text
 * in PlayerPrefs. The flow runs from account login, through server choice, to entering the game;
 * when no character exists yet, it first goes through race choice, name input and character
 * creation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LitJson;
using UnityEngine;
using Core;
using Data;

using MyGUI;
using SystemUI;
using Data.Classes;

namespace Scene.Login
{
    public class LoginScene : IScene
    {
        #region State
        /// <summary>
        /// Steps of the login flow. SelectServer, HFLogin, LoginFail, CreateRoleWait and
        /// CreateRoleFail have no render case, so in those states only the background is drawn
        /// while a popup or message box handles input. InputData has no init case and gets its
        /// setup from TransToInputData.
        /// </summary>
        private enum State
        {
            None,
            Menu,

            SelectServer,

            LoginWait,
            LoginFail,
            SelectRace,
            TransToInputData,
            InputData,
            TransToSelectRace,
            CreateRoleWait,
            CreateRoleFail,
            GCLogin,
            HFLogin,
        }

        /// <summary>
        /// curState is the step being rendered. nextState is a pending change, where None means
        /// nothing is pending. Because nextState starts as Menu, the first OnGUI call enters the
        /// menu.
        /// </summary>
        private State curState;
        private State nextState = State.Menu;
        #endregion

        private GUIStyle btnStyle = GUIStyles.button;
        private GUIStyle textFieldStyle;
        private GUIStyle btnStyleLarge;

        private Texture bg;

        /// <summary>
        /// Error text copied from a failure event; LoginFail_Init or CreateRoleFail_Init then shows
        /// it.
        /// </summary>
        private string message;

        #region SelectRace
        private Texture figure1;
        private Texture figure2;
        private Texture figure3;
        private GUIStyle selectRaceBottom;
        /// <summary>
        /// Chosen figure: 0 means none yet, and 1 to 3 match figure1 to figure3. The value is
        /// passed to CreateUserRole as given.
        /// </summary>
        private int selectRace = 0;
        #endregion

        #region InputData
        private GUIStyle inputDataBottom;
        private GUIStyle inputDataFrame;
        private string roleName = string.Empty;
        private string baseName = string.Empty;
        #endregion

        private GUIStyle smallText;
        private GUIStyle noticeTextStyle;

        #region Notice
        private ScrollLabel noticeLabel;
        private Texture2D noticeImg;
        /// <summary>
        /// Horizontal offset of the sliding race and input-data pages; it runs between 0 and
        /// -Game.screenWidth.
        /// </summary>
        private Vector2 transPos;
        #endregion
        private Texture2D gameCenterIcon;
        private Texture2D cyleroIcon;
        private Texture2D facebookIcon;
        private Texture2D twitterIcon;
        private Texture2D optionIcon;
        /// <summary>
        /// Notice text shown in the menu panel. It starts from the PlayerPrefs copy and is replaced
        /// when _GetNotice succeeds.
        /// </summary>
        private string notice;

        /// <summary>
        /// Static, so the choice outlives this scene instance. LoginWait_Render reads it to decide
        /// which account uid goes to EnterGame.
        /// </summary>
        public static UseAccount useAccount = UseAccount.Cylero;

        /// <summary>
        /// The "Authenticating" box. GCLogin_Render only checks login progress while this box is
        /// still shown.
        /// </summary>
        private MessageBox waitMsgBox = null;

        public enum UseAccount
        {
            GameCenter,
            Cylero
        }

        public LoginScene()
        {
        }

        public string SceneName
        {
            get
            {
                return "Login";
            }
        }

        /// <summary>
        /// Prepares assets and audio, resets game state and starts the server-list and notice
        /// downloads. Menu needs no init of its own because Init does this work.
        /// </summary>
        public void Init(object args)
        {
            Game.game.UnlockScreen();

            bg = Resources.Load("login/bg") as Texture;

            // All the derived styles are built together, once per instance. noticeTextStyle copies
            // textFieldStyle, so it has to be created after it.
            if (null == textFieldStyle)
            {
                textFieldStyle = new GUIStyle();
                textFieldStyle.normal.textColor = Color.white;
                textFieldStyle.font = GUIStyles.largeFont;
                textFieldStyle.alignment = TextAnchor.MiddleLeft;

                smallText = new GUIStyle(GUIStyles.textFieldWhite);
                smallText.font = GUIStyles.smallFont;
                smallText.clipping = TextClipping.Overflow;
                smallText.normal.textColor = Color.yellow;

                btnStyleLarge = new GUIStyle(GUIStyles.button);
                btnStyleLarge.font = GUIStyles.largeFont;

                noticeTextStyle = new GUIStyle(textFieldStyle);
                noticeTextStyle.wordWrap = true;
            }

            cyleroIcon = Resources.Load("icon/cylero", typeof(Texture2D)) as Texture2D;
            facebookIcon = Resources.Load("icon/facebook", typeof(Texture2D)) as Texture2D;
            twitterIcon = Resources.Load("icon/twitter", typeof(Texture2D)) as Texture2D;
            gameCenterIcon = Resources.Load("icon/gameCenter", typeof(Texture2D)) as Texture2D;
            optionIcon = Resources.Load("icon/option", typeof(Texture2D)) as Texture2D;

            noticeImg = GUI2X.Load("login/noticeBG") as Texture2D;
            noticeLabel = new ScrollLabel();

            Game.game.RestStaticValue();

            // The title music only restarts when another clip is playing, so returning to this
            // scene while the title clip is already set does not restart it.
            if (Game.bgmSource.clip != Sound.title)
            {
                Game.bgmSource.Stop();
                Game.bgmSource.clip = Sound.title;
                Game.bgmSource.Play();
            }

            // GameData.Dispose runs here and again when the enter-game wait is cancelled, so each
            // login attempt begins without leftover game data.
            GameData.Dispose();

            // The previous session's notice is shown at once; _GetNotice may overwrite it later.
            notice = PlayerPrefs.GetString("notice", string.Empty);
            Game.game.StartCoroutine(_GetServerList());
            Game.game.StartCoroutine(_GetNotice());
        }

        string[] hosts = new string[] { "wos.example" };

        /// <summary>
        /// Downloads the server list from a host picked at random. On a positive code it stores the
        /// list as "name,url" entries joined by "|", both in SelectServerUI.defaultSeverList and in
        /// PlayerPrefs "serverList", where the SelectServerUI constructor reads it.
        /// </summary>
        IEnumerator _GetServerList()
        {
            WWW http = new WWW("http://" + hosts[Random.Range(0, hosts.Length)] + "/do.php?m=server&a=list");
            yield return http;

            try
            {
                JsonData json = JsonMapper.ToObject(http.text);
                int code = int.Parse(json["code"].ToString());
                // A code of zero or less leaves the cached list untouched. A positive code with an
                // empty array stores an empty string, and SelectServerUI then keeps its built-in
                // entry.
                if (code > 0)
                {
                    List<string> serverList = new List<string>();
                    var ss = json["serverList"];

                    for (int i = 0; i < ss.Count; i++)
                    {
                        var j = ss[i];
                        serverList.Add(j["name"].ToString().Trim() + "," + j["url"].ToString().Trim());
                    }

                    SelectServerUI.defaultSeverList = string.Join("|", serverList.ToArray());
                    PlayerPrefs.SetString("serverList", SelectServerUI.defaultSeverList);
                    PlayerPrefs.Save();
                }
            }
            catch (System.Exception e)
            {
                // Bad JSON, a missing key or a failed request is only logged, and the PlayerPrefs
                // copy from earlier runs stays in use.
                Debug.Log(e);
            }
        }

        /// <summary>
        /// Downloads the notice messages and joins them with blank lines between them. For example,
        /// "A" and "B" become "A\n\nB". The result replaces the displayed notice and its
        /// PlayerPrefs copy, but only when code is positive.
        /// </summary>
        IEnumerator _GetNotice()
        {
            WWW http = new WWW("http://" + hosts[Random.Range(0, hosts.Length)] + "/do.php?m=server&a=notice");
            yield return http;
            try
            {
                JsonData json = JsonMapper.ToObject(http.text);
                int code = int.Parse(json["code"].ToString());

                if (code > 0)
                {
                    var ns = json["notice"];
                    List<string> tmp = new List<string>();
                    for (int i = 0; i < ns.Count; i++)
                    {
                        var j = ns[i];
                        tmp.Add(j["msg"].ToString().Trim());
                    }

                    notice = string.Join("\n\n", tmp.ToArray());
                    PlayerPrefs.SetString("notice", notice);
                    PlayerPrefs.Save();
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        }

        public void Release()
        {
        }

        public void Logic(bool enabled)
            {
        }

        public void Render()
        {
        }

        /// <summary>
        /// Limit for Game Center authentication. GCLogin_Init resets and starts it, and
        /// GCLogin_Render treats timeout.Logic() returning true as a failure.
        /// </summary>
        public Timer timeout = new Timer(20000, 1);


        /// <summary>
        /// Draws the background and version label, applies any pending state change exactly once,
        /// and then renders the current state. Because of this, a state change made during one
        /// frame's rendering takes effect on the next OnGUI call.
        /// </summary>
        public void OnGUI(bool enabled)
        {
            GUI2X.DrawTexture(new Rect(0, 0, Game.screenWidth, Game.screenHeight), bg);

            // smallText is shared with the menu's yellow hint text, so its colour is saved and put
            // back after the version label.
            var c = smallText.normal.textColor;
            smallText.normal.textColor = GUIStyles.ColorNormal;
            GUI2X.Label(new Rect(Game.screenWidth - 40, Game.screenHeight - 16, 50, 16), "Ver 1.2.3", smallText);
            smallText.normal.textColor = c;

            // nextState is cleared before the _Init method runs, so an init that sets nextState
            // itself queues the next change for the following call.
            if (nextState != State.None)
            {
                curState = nextState;
                nextState = State.None;

                switch (curState)
                {
                    case State.SelectServer: SelectServer_Init(); break;

                    case State.LoginWait: LoginWait_Init(); break;

                    case State.LoginFail: LoginFail_Init(); break;
                    case State.SelectRace: SelectRace_Init(); break;
                    case State.TransToInputData: TransToInputData_Init(); break;
                    case State.TransToSelectRace: TransToSelectRace_Init(); break;
                    case State.CreateRoleWait: CreateRoleWait_Init(); break;
                    case State.CreateRoleFail: CreateRoleFail_Init(); break;
                    case State.HFLogin: HFLogin_Init(); break;
                    case State.GCLogin: GCLogin_Init(); break;
                    default: break;
                }
            }


            // InputData_Render and SelectRace_Render get a zero offset here; only the transition
            // states move them.
            switch (curState)
            {
                case State.Menu: Menu_Render(enabled); break;
                case State.SelectRace: SelectRace_Render(enabled, Vector2.zero); break;
                case State.TransToInputData: TransToInputData_Render(enabled); break;
                case State.InputData: InputData_Render(enabled, Vector2.zero); break;
                case State.TransToSelectRace: TransToSelectRace_Render(enabled); break;
                case State.GCLogin: GCLogin_Render(enabled); break;
                case State.LoginWait: LoginWait_Render(enabled); break;

                default: break;
            }
        }

        /// <summary>
        /// Lays out the menu. Login buttons are centred in the right half of the screen, the notice
        /// panel sits just left of centre, the registration hint is at the bottom left, and the
        /// option, Twitter and Facebook icons are at the bottom right.
        /// </summary>
        private void Menu_Render(bool enabled)
        {
            var w = 140;
            var x = Game.screenWidth >> 1;
            // With screenWidth 480: x = 240, and the group starts at 240 + ((240 - 140) >> 1) =
            // 290, which centres the 140-wide column in the right half.
            GUI2X.BeginGroup(new Rect(x + ((x - w) >> 1), 120, w, 160));
            int yy = 0;
            int height = 36;
            int offsetY = 36 + 10;
            GUI.enabled = enabled;
            // The Game Center button only exists on iPhone. The icon is drawn after the button so
            // it appears on top of it, inside the leading spaces of the label.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (SoundButton.OnGUI(new Rect(0, yy, w, height), "    Game Center", btnStyleLarge))
                {
                    nextState = State.GCLogin;
                    useAccount = UseAccount.GameCenter;
                }
                GUI2X.DrawTexture(new Rect(8, yy + 6, 24, 24), gameCenterIcon);
            }
            // yy advances even when no Game Center button is drawn, so the CyleRo button always
            // sits in the second slot.
            yy += offsetY;

            if (SoundButton.OnGUI(new Rect(0, yy, w, height), "    CyleRo", btnStyle))
            {
                // toReg goes to HFLoginUI. The plain button opens login, while the hint text below
                // sets it to true to request registration.
                toReg = false;
                nextState = State.HFLogin;
                useAccount = UseAccount.Cylero;
            }
            GUI2X.DrawTexture(new Rect(8, yy + 6, 24, 24), cyleroIcon);

            GUI.enabled = true;
            GUI2X.EndGroup();

            int noticeW = 210;
            // The notice panel is 210 wide and ends at the screen centre. Its text is inset by 14
            // on the sides and bottom and by 32 at the top.
            Rect rc = new Rect(x - noticeW, 80, noticeW, 158);
            GUI2X.DrawTexture(rc, noticeImg);
            noticeLabel.OnGUI(rc, notice, new RectOffset(14, 14, 32, 14), null, noticeTextStyle, enabled);

            rc = new Rect(20, Game.screenHeight - 50, 32, 32);
            GUI2X.DrawTexture(rc, cyleroIcon);
            rc.x = rc.xMax + 4;
            rc.width = 180;
            string text = "Register cylero account, you can play multiple characters with different Cylero accounts.";
            // Drawing the text in black offset by one pixel, then in white at the right place,
            // gives it a drop shadow.
            GUI.color = Color.black;
            GUI2X.Label(rc.Offset(1, 1), text, smallText);
            GUI.color = Color.white;
            GUI2X.Label(rc, text, smallText);
            // The click area starts at the icon (x = 20) and is 192 wide, so it covers the icon
            // and most of the text.
            if (enabled && GUITouch.IsGUIRectClick(new Rect(20, rc.y, 192, 32)))
            {
                toReg = true;
                useAccount = UseAccount.Cylero;
                nextState = State.HFLogin;
            }

            // The icons sit right to left, 50 apart: options at screenWidth - 52, then Twitter,
            // then Facebook.
            rc = new Rect(Game.screenWidth - 20 - 32, Game.screenHeight - 50, 32, 32);
            GUI2X.DrawTexture(rc, optionIcon);
            if (enabled && GUITouch.IsGUIRectClick(rc))
            {
                new OptionUI(true).AddToPopup();
            }

            rc.x -= 50;
            GUI2X.DrawTexture(rc, twitterIcon);
            if (enabled && GUITouch.IsGUIRectClick(rc))
            {
                // If already logged in, a post popup opens; otherwise only the login starts, and a
                // second tap is needed to post.
                if (AccountData.twitter.Logined)
                {
                    new MyGUI.TTPostUI(string.Empty, null).AddToPopup();
                }
                else
                {
                    AccountData.twitter.Login(null);
                }
            }

            rc.x -= 50;
            GUI2X.DrawTexture(rc, facebookIcon);
            if (enabled && GUITouch.IsGUIRectClick(rc))
            {
                if (AccountData.facebook.Logined)
                {
                    new MyGUI.FBPostUI(string.Empty, null).AddToPopup();
                }
                else
                {
                    AccountData.facebook.Login(null);
                }
            }
        }

        private bool toReg = false;

        #region GameCenter
        /// <summary>
        /// Restarts the timeout and shows a wait box. The box has no callback, so it only closes
        /// through MessageBox.CloseAll in GCLogin_Render.
        /// </summary>
        private void GCLogin_Init()
        {
            timeout.Reset();
            timeout.Start();
            waitMsgBox = MessageBox.Show("Authenticating... \nPlease wait!", null, null);
        }

        private void GCLogin_Render(bool enabled)
        {
            if (waitMsgBox != null && waitMsgBox.IsShown)
            {
                // Failure or timeout is checked before success, so a late login after a timeout
                // still counts as failed and returns to the menu once OK is pressed.
                if (AccountData.gameCenter.state == GameCenter.State.Failed || timeout.Logic())
                {
                    MessageBox.CloseAll();
                    waitMsgBox = null;
                    MessageBox.Show("Authenticate failed!", null, (r) =>
                    {
                        nextState = State.Menu;
                    }, "OK");
                }
                else if (AccountData.gameCenter.Logined)
                {
                    MessageBox.CloseAll();
                    nextState = State.SelectServer;
                }
            }
        }
        #endregion

        #region HandFer
        /// <summary>
        /// The HFLoginUI popup reports the result through its callback. Success goes on to server
        /// selection, and failure or cancel returns to the menu.
        /// </summary>
        private void HFLogin_Init()
        {
            Game.game.popupManager.AddPopup(new HFLoginUI((sucess) =>
            {
                if (sucess)
                {
                    nextState = State.SelectServer;
                }
                else
                {
                    nextState = State.Menu;
                }
            }, toReg));
        }
        #endregion

        private void SelectServer_Init()
        {
            // SelectServerUI can call back from inside its constructor when there is only one
            // server. In that case nextState becomes LoginWait before AddToPopup runs.
            new SelectServerUI((i) =>
            {
                if (i) nextState = State.LoginWait;
                else nextState = State.Menu;
            }).AddToPopup();
        }


        /// <summary>
        /// The "Entering game" box. LoginWait_Render nulls this field after its first check, so
        /// EnterGame is requested once per LoginWait entry.
        /// </summary>
        private MessageBox loginWaitMsgBox = null;

        private void LoginWait_Init()
        {
            // Handlers are attached before the request is sent in LoginWait_Render, so no reply
            // can arrive before they are in place.
            EnterGame_EventAdd();

            // Cancel detaches the handlers, drops any partly loaded game data and returns to the
            // menu. A late reply then finds no handler in this scene.
            loginWaitMsgBox = MessageBox.Show("Entering game... \nPlease wait!", null, (r) =>
            {
                EnterGame_EventRemove();
                GameData.Dispose();
                nextState = State.Menu;
            }, "Cancel");
        }

        private void LoginWait_Render(bool enabled)
        {
            if (loginWaitMsgBox != null && loginWaitMsgBox.IsShown)
            {
                loginWaitMsgBox = null;
                switch (useAccount)
                {
                    case UseAccount.GameCenter:
                        // Game Center sends its uid in the third argument and Cylero in the first,
                        // with "1" passed in the middle in both cases.
                        GameData.gameData.EnterGame(string.Empty, "1", AccountData.gameCenter.uid);
                        break;
                    case UseAccount.Cylero:
                        GameData.gameData.EnterGame(AccountData.cylero.uid, "1", string.Empty);
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the enter-game error from message; OK goes back to the menu.
        /// </summary>
        private void LoginFail_Init()
        {
            MessageBox.Show(message, null, (r) =>
            {
                nextState = State.Menu;
            }, "OK");
        }

        /// <summary>
        /// Loads the race-select artwork and bottom bar style only when they are still null, so
        /// returning to this step reuses them.
        /// </summary>
        private void SelectRace_Init()
        {
            if (null == selectRaceBottom)
            {
                selectRaceBottom = new GUIStyle();
                selectRaceBottom.normal.background = Resources.Load("login/selectRaceBottom", typeof(Texture2D)) as Texture2D;
                selectRaceBottom.border = new RectOffset(4, 4, 4, 4);
            }

            if (figure1 == null)
            {
                figure1 = Resources.Load("login/figure1") as Texture;
            }
            if (figure2 == null)
            {
                figure2 = Resources.Load("login/figure2") as Texture;
            }
            if (figure3 == null)
            {
                figure3 = Resources.Load("login/figure3") as Texture;
            }
        }

        /// <summary>
        /// Draws the three figures at the given offset; the selected one is drawn at full colour
        /// and the rest in grey. A tap inside a figure's rectangle selects it. For example, with
        /// figure1 100 wide, rect1.x = 90 - 50 = 40, and every figure's bottom edge sits 60 above
        /// the screen bottom.
        /// </summary>
        private void SelectRace_Render(bool enabled, Vector2 offset)
        {
            GUI2X.BeginGroup(new Rect(offset.x, offset.y, Game.screenWidth, Game.screenHeight));

            //figure1
            GUI.color = (1 == selectRace) ? Color.white : Color.gray;
            Rect rect1 = new Rect(90 - (figure1.width >> 1), Game.screenHeight - 60 - figure1.height, figure1.width, figure1.height);
            GUI2X.DrawTexture(rect1, figure1);
            if (enabled && GUITouch.IsClick && rect1.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
            {
                selectRace = 1;
            }

            //figure2
            GUI.color = (2 == selectRace) ? Color.white : Color.gray;
            Rect rect2 = new Rect(Game.screenWidth - 90 - (figure1.width >> 1), Game.screenHeight - 60 - figure2.height, figure2.width, figure2.height);
            GUI2X.DrawTexture(new Rect(Game.screenWidth - 90 - (figure1.width >> 1), Game.screenHeight - 60 - figure2.height, figure2.width, figure2.height), figure2);
            if (enabled && GUITouch.IsClick && rect2.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
            {
                selectRace = 2;
            }

            //figure3
            GUI.color = (3 == selectRace) ? Color.white : Color.gray;
            Rect rect3 = new Rect((Game.screenWidth - figure1.width) >> 1, Game.screenHeight - 60 - figure3.height, figure3.width, figure3.height);
            GUI2X.DrawTexture(new Rect((Game.screenWidth - figure1.width) >> 1, Game.screenHeight - 60 - figure3.height, figure3.width, figure3.height), figure3);
            if (enabled && GUITouch.IsClick && rect3.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
            {
                selectRace = 3;
            }

            GUI.color = Color.white;
            Rect rect = new Rect(6, Game.screenHeight - 56, Game.screenWidth - 12, 45);
            GUI2X.BeginGroup(rect, selectRaceBottom);
            {
                int btnW = 80;
                int btnH = 29;
                GUI.enabled = enabled;
                if (SoundButton.OnGUI(new Rect(9, (rect.height - btnH) / 2f, btnW, btnH), "< Previos", btnStyle))
                {
                    nextState = State.Menu;
                }
                // Next stays disabled until a figure is chosen (selectRace above 0).
                GUI.enabled = enabled && 0 < selectRace;
                if (SoundButton.OnGUI(new Rect(rect.width - 9 - btnW, (rect.height - btnH) / 2f, btnW, btnH), "Next >", btnStyle))
                {
                    nextState = State.TransToInputData;
                }
            }
            GUI2X.EndGroup();

            GUI2X.EndGroup();

            GUI.enabled = true;
        }

        #region TransToInputData
        /// <summary>
        /// Loads the input-data styles before the slide starts, because InputData_Render is drawn
        /// during the transition and InputData has no init of its own.
        /// </summary>
        private void TransToInputData_Init()
        {
            InitInputData();
            transPos = Vector2.zero;
        }

        /// <summary>
        /// Slides both pages left at 1000 units per second, with input data drawn one screen width
        /// to the right of race select. Both are drawn disabled during the slide. With screenWidth
        /// 480, the slide takes about 0.48 s, after which the offset is clamped to -480 and
        /// InputData takes over.
        /// </summary>
        private void TransToInputData_Render(bool enabled)
        {
            SelectRace_Render(false, transPos);
            InputData_Render(false, new Vector2(transPos.x + Game.screenWidth, 0));

            if (transPos.x > -Game.screenWidth)
            {
                transPos.x -= Time.deltaTime * 1000;
            }
            if (transPos.x < -Game.screenWidth)
            {
                transPos.x = -Game.screenWidth;
                nextState = State.InputData;
            }
        }
        #endregion

        #region InputData
        /// <summary>
        /// Builds each 9-sliced style only once; the borders of 4 keep the corners of the texture
        /// from stretching.
        /// </summary>
        private void InitInputData()
        {
            if (inputDataBottom == null)
            {
                inputDataBottom = new GUIStyle();
                inputDataBottom.normal.background = Resources.Load("login/inputDataBottom", typeof(Texture2D)) as Texture2D;
                inputDataBottom.border = new RectOffset(4, 4, 4, 4);
            }

            if (inputDataFrame == null)
            {
                inputDataFrame = new GUIStyle();
                inputDataFrame.normal.background = Resources.Load("login/inputDataFrame", typeof(Texture2D)) as Texture2D;
                inputDataFrame.border = new RectOffset(4, 4, 4, 4);
            }
        }

        private void InputData_Render(bool enabled, Vector2 offset)
        {
            GUI2X.BeginGroup(new Rect(offset.x, offset.y, Game.screenWidth, Game.screenHeight));

            // The 420-wide frame is centred; with screenWidth 480 its x is (480 - 420) >> 1 = 30.
            // Both text fields sit in its right half, starting at 215.
            Rect rc = new Rect((Game.screenWidth - 420) >> 1, 72, 420, 118);
            GUI2X.BeginGroup(rc, inputDataFrame);
            GUI.enabled = enabled;
            roleName = GUI2X.TextField(new Rect(215, 23, 210, 32), roleName, 10, textFieldStyle);
            baseName = GUI2X.TextField(new Rect(215, 60, 210, 32), baseName, 10, textFieldStyle);
            GUI.enabled = true;
            GUI2X.EndGroup();

            GUI.color = Color.white;
            Rect rect = new Rect(6, Game.screenHeight - 56, Game.screenWidth - 12, 45);
            GUI.enabled = true;
            GUI2X.BeginGroup(rect, inputDataBottom);
            {
                int btnW = 80;
                int btnH = 29;
                GUI.enabled = enabled;
                if (SoundButton.OnGUI(new Rect(9, (rect.height - btnH) / 2f, btnW, btnH), "< Previos", btnStyle))
                {
                    nextState = State.TransToSelectRace;
                }
                // Complete is enabled only when both names are non-empty.
                GUI.enabled = enabled && !string.IsNullOrEmpty(roleName) && !string.IsNullOrEmpty(baseName);
                if (SoundButton.OnGUI(new Rect(rect.width - 9 - btnW, (rect.height - btnH) / 2f, btnW, btnH), "Complete >", btnStyle))
                {
                    nextState = State.CreateRoleWait;
                }
            }
            GUI2X.EndGroup();

            GUI2X.EndGroup();

            GUI.enabled = true;
        }
        #endregion

        #region TransToSelectRace
        /// <summary>
        /// Starts from the fully slid position so the reverse slide runs the forward animation
        /// backwards.
        /// </summary>
        private void TransToSelectRace_Init()
        {
            transPos = new Vector2(-Game.screenWidth, 0);
        }

        /// <summary>
        /// Moves both pages right at 1000 units per second until the offset passes 0, then clamps
        /// it and returns to SelectRace, keeping the chosen figure.
        /// </summary>
        private void TransToSelectRace_Render(bool enabled)
        {
            SelectRace_Render(false, transPos);
            InputData_Render(false, new Vector2(transPos.x + Game.screenWidth, 0));

            if (transPos.x < 0)
            {
                transPos.x += Time.deltaTime * 1000;
            }
            if (transPos.x > 0)
            {
                transPos.x = 0;
                nextState = State.SelectRace;
            }
        }
        #endregion

        #region CreateRoleWait
        /// <summary>
        /// Shows a cancellable wait box, attaches the create-role handlers and sends the request
        /// with the chosen names and race. Cancel detaches the handlers and goes back to name input
        /// without losing the text typed.
        /// </summary>
        private void CreateRoleWait_Init()
        {
            MessageBox.Show("Creating character...", null, (r) =>
            {
                CreateRole_EventRemove();
                nextState = State.InputData;
            }, "Cancel");
            
            CreateRole_EventAdd();
            GameData.gameData.CreateUserRole(AccountData.username, AccountData.userkey, roleName, baseName, selectRace);
        }
        #endregion

        #region CreateRoleFail
        private void CreateRoleFail_Init()
        {
            MessageBox.Show(message, null, (r) =>
            {
                nextState = State.InputData;
            }, "OK");
        }
        #endregion

        #region EnterGame_Event
        /// <summary>
        /// Attaches the three enter-game outcomes. Each handler detaches all three again, so at
        /// most one of them acts for each request.
        /// </summary>
        private void EnterGame_EventAdd()
        {
            GameData.gameData.OnEnterGameSucc += HandleGameDatagameDataOnEnterGameSucc;
            GameData.gameData.OnEnterGameFail += HandleGameDatagameDataOnEnterGameFail;
            GameData.gameData.OnNeedCreateUserRole += HandleGameDatagameDataOnNeedCreateUserRole;
        }

        private void EnterGame_EventRemove()
        {
            GameData.gameData.OnEnterGameSucc -= HandleGameDatagameDataOnEnterGameSucc;
            GameData.gameData.OnEnterGameFail -= HandleGameDatagameDataOnEnterGameFail;
            GameData.gameData.OnNeedCreateUserRole -= HandleGameDatagameDataOnNeedCreateUserRole;
        }
        #endregion

        #region CreateRole_Event
        /// <summary>
        /// Attaches the create-role outcomes; each handler and the Cancel button detach both.
        /// </summary>
        private void CreateRole_EventAdd()
        {
            GameData.gameData.OnCreateUserRoleSucc += HandleGameDatagameDataOnCreateUserRoleSucc;
            GameData.gameData.OnCreateUserRoleFail += HandleGameDatagameDataOnCreateUserRoleFail;
        }

        private void CreateRole_EventRemove()
        {
            GameData.gameData.OnCreateUserRoleSucc -= HandleGameDatagameDataOnCreateUserRoleSucc;
            GameData.gameData.OnCreateUserRoleFail -= HandleGameDatagameDataOnCreateUserRoleFail;
        }
        #endregion

        /// <summary>
        /// Closes the wait box and stores the error for CreateRoleFail_Init, which returns to name
        /// input.
        /// </summary>
        void HandleGameDatagameDataOnCreateUserRoleFail(GameEventArgs e)
        {
            CreateRole_EventRemove();
            MessageBox.CloseAll();
            message = e.message;
            nextState = State.CreateRoleFail;
        }

        /// <summary>
        /// A new character leads straight to LoginWait, which attaches the enter-game handlers and
        /// repeats the enter-game request.
        /// </summary>
        void HandleGameDatagameDataOnCreateUserRoleSucc(GameEventArgs e)
        {
            CreateRole_EventRemove();
            MessageBox.CloseAll();
            nextState = State.LoginWait;
        }

        /// <summary>
        /// On entering the game: saves the Cylero account, closes message boxes and chat, switches
        /// to the city scene, starts battle processing and saves soldier data. It then asks each
        /// logged-in social service for friends when the user data lacks that service's ID, or for
        /// Game Center, when the ID differs. Store setup runs last.
        /// </summary>
        void HandleGameDatagameDataOnEnterGameSucc(GameEventArgs e)
        {
            EnterGame_EventRemove();
            AccountData.cylero.Save();
            MessageBox.CloseAll();
            MyGUI.ChatUI.chatUI.Close();

            Game.game.ChangeScene(new City.CityScene(), null);
            Game.game.battleProcessor.Start();
            HeroData.SoldierSaveAll();
            if (AccountData.gameCenter.Logined && AccountData.gameCenter.uid != GameData.gameData.userData.GameCenterID)
            {
                AccountData.gameCenter.GetFriends(true);
            }
            if (AccountData.facebook.Logined && string.IsNullOrEmpty(GameData.gameData.userData.FacebookID))
            {
                AccountData.facebook.GetFriends(true);
            }
            if (AccountData.twitter.Logined && string.IsNullOrEmpty(GameData.gameData.userData.TwitterID))
            {
                AccountData.twitter.GetFriends(true);
            }
            MyGUI.StoreUI.Init();
        }

        /// <summary>
        /// Stores the server error for LoginFail_Init, which shows it and returns to the menu.
        /// </summary>
        void HandleGameDatagameDataOnEnterGameFail(GameEventArgs e)
        {
            EnterGame_EventRemove();
            MessageBox.CloseAll();
            message = e.message;
            nextState = State.LoginFail;
        }

        /// <summary>
        /// The account has no character yet, so the flow moves to race selection, then name input
        /// and CreateUserRole.
        /// </summary>
        void HandleGameDatagameDataOnNeedCreateUserRole(GameEventArgs e)
        {
            EnterGame_EventRemove();
            MessageBox.CloseAll();
            nextState = State.SelectRace;
        }
    }
}
