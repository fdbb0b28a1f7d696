/*
 * Modal window for signing in to or registering a Cylero account, driven by a small state machine
 * inside OnWindow. A requested state is stored in nextState2 and applied at the start of the next
 * OnWindow call, where one-time entry work such as prefilling or clearing fields runs. Moving
 * between login and register animates deltaHeight, which grows or shrinks the window and reveals
 * the confirm row drawn by OnGUI_Content. The close callback receives false when the user closes
 * the window and true after a successful login or registration.
 */
using UnityEngine;
using System.Collections.Generic;
using Data;

namespace Scene.Login
{
	/// <summary>
	/// Cylero Login UI
	/// </summary>
    public class HFLoginUI : MyGUI.WindowUIEx
    {
        /// <summary>
        /// Receives true after a successful login or registration and false when the user closes
        /// the window.
        /// </summary>
        public delegate void Callback(bool sucess);

        /// <summary>
        /// The Trans states animate between the login and register layouts; RegisterOnly shows the
        /// registration form from the start, with Close instead of Cancel.
        /// </summary>
        public enum State2
        {
            None,
            Login,
            TransToRegister,
            Register,
            TransToLogin,
            RegisterOnly,
        }

        private const string BTN_LOGIN = "Login";
        private const string BTN_REGISTER = "Register";
        private const string BTN_CLOSE = "Close";
        private const string BTN_CANCEL = "Cancel";

        /// <summary>
        /// nextState2 starts as Login, so the first OnWindow call runs the Login entry step and
        /// prefills the stored credentials.
        /// </summary>
        private State2 curState2 = State2.None, nextState2 = State2.Login;
		private string username = string.Empty;
		private string password = string.Empty;
        private string confirm = string.Empty;
		private string[] login_btns = new string[] { BTN_LOGIN, BTN_REGISTER, BTN_CLOSE };
		private string[] register_btns = new string[] { BTN_REGISTER, BTN_CANCEL };
		private string[] register2_btns = new string[] { BTN_REGISTER, BTN_CLOSE };
		private GUIStyle textfieldStyle;
        /// <summary>
        /// Extra window height, from 0 to 24, that makes room for the confirm row; it also sets
        /// that row's visible height.
        /// </summary>
        private float deltaHeight;
        private Callback callback;


        public HFLoginUI(Callback closeCallback) : this(closeCallback, false) { }
        /// <summary>
        /// The window is 300 by 200 and centred on the screen.
        /// </summary>
        public HFLoginUI(Callback closeCallback, bool registerOnly) : base(new Rect((Game.screenWidth - 300) / 2, (Game.screenHeight - 200) / 2, 300, 200), "Cylero")
        {
            callback = closeCallback;
            textfieldStyle = new GUIStyle();
            textfieldStyle.font = GUIStyles.midFont;
            textfieldStyle.normal.background = (Texture2D)UnityEngine.Resources.Load("gui/textfield/bg");
            textfieldStyle.normal.textColor = Color.white;
            textfieldStyle.alignment = TextAnchor.MiddleLeft;
            textfieldStyle.border = new RectOffset(3, 3, 3, 3);
            textfieldStyle.padding = new RectOffset(4, 4, 0, 0);
            if (registerOnly) nextState2 = State2.RegisterOnly;
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);
            // Applying the pending state once per change keeps entry steps, such as clearing
            // fields, from repeating every frame.
            if (nextState2 != State2.None)
            {
                curState2 = nextState2;
                nextState2 = State2.None;
                switch (curState2)
                {
                    case State2.TransToRegister:
                    case State2.TransToLogin:
                        // Timing starts here, so the first resize step counts only time spent in
                        // the transition.
                        lastTime = Time.time;
                        break;
                    case State2.Login:
                        username = AccountData.cylero.username;
                        password = AccountData.cylero.password;
                        break;
                    case State2.Register:
                        confirm = string.Empty;
                        break;
                    case State2.RegisterOnly:
                        username = string.Empty;
                        password = string.Empty;
                        confirm = string.Empty;
                        // The confirm row appears at full height at once, with no animation; the
                        // window is resized and recentred as in the transitions.
                        deltaHeight = 24;
                        // The gap between window and client height is the frame around the
                        // content; keeping it fixed lets the client area grow by exactly
                        // deltaHeight.
                        float oldHeight = rect.height - client.height;
                        rect.height = 200 + deltaHeight;
                        client.height = rect.height - oldHeight;
                        rect.y = (Game.screenHeight - rect.height) / 2;
                        break;
                }
            }

            switch (curState2)
            {
                case State2.Login:
                    OnGUI_Content(enabled);
                    switch (OnGUI_Bottom(login_btns, enabled, enabled, enabled))
                    {
                        case BTN_CLOSE:
                            Close();
                            if (callback != null) callback(false);
                            break;
                        case BTN_REGISTER:
                            nextState2 = State2.TransToRegister;
                            break;
                        case BTN_LOGIN:
                            // The box stays up while waiting. On success every box closes; on
                            // failure a non-empty message is shown, and an empty message shows
                            // nothing further.
                            MessageBox.Show("Authenticating...");
                            AccountData.cylero.Login(username, password, (sucess, msg) =>
                            {
                                if (sucess)
                                {
                                    MessageBox.CloseAll();
                                    Close();
                                    if (callback != null) callback(true);
                                }
                                else if (!string.IsNullOrEmpty(msg))
                                {
                                    MessageBox.Show(msg, null, null, "OK");
                                }
                            });
                            break;
                    }
                    break;
                case State2.TransToRegister:
                    // Grows 200 units per second and reaches 24 in about 0.12 s; any overshoot is
                    // clamped to 24 and the Register state is requested.
                    if (deltaHeight < 24)
                    {
                        deltaHeight += (Time.time - lastTime) * 200;
                        lastTime = Time.time;
                    }
                    if (deltaHeight >= 24)
                    {
                        deltaHeight = 24;
                        nextState2 = State2.Register;
                    }
                    // Example: with a frame of 30 and a deltaHeight of 12, the window becomes 212
                    // and the client 182, and the window top moves so it stays centred.
                    float oldHeight = rect.height - client.height;
                    rect.height = 200 + deltaHeight;
                    client.height = rect.height - oldHeight;
                    rect.y = (Game.screenHeight - rect.height) / 2;
                    // During the animation the form is drawn disabled, so no typing or button
                    // press happens mid-resize.
                    OnGUI_Content(false);
                    OnGUI_Bottom(register_btns, false, false);
                    break;
                case State2.Register:
                case State2.RegisterOnly:
                    OnGUI_Content(enabled);
                    // The first flag lets Register work only when password and confirm match;
                    // Register mode offers Cancel back to login, while RegisterOnly offers Close.
                    switch (OnGUI_Bottom(curState2 == State2.Register ? register_btns : register2_btns, enabled && password == confirm, enabled))
                    {
                        case BTN_CLOSE:
                            Close();
                            if (callback != null) callback(false);
                            break;
                        case BTN_CANCEL:
                            nextState2 = State2.TransToLogin;
                            break;
                        case BTN_REGISTER:
                            MessageBox.Show("Registering...");
                            // Unlike login, any failure shows msg, even an empty one.
                            AccountData.cylero.Register(username, password, (sucess, msg) =>
                            {
                                if (sucess)
                                {
                                    MessageBox.CloseAll();
                                    Close();
                                    if (callback != null) callback(true);
                                }
                                else
                                    MessageBox.Show(msg, null, null, "OK");
                            });
                            break;
                    }
                    break;
                case State2.TransToLogin:
                    // Shrinks at the same rate; at zero the confirm row is gone and Login is
                    // requested, whose entry step reloads the stored credentials.
                    if (deltaHeight > 0)
                    {
                        deltaHeight -= (Time.time - lastTime) * 200;
                        lastTime = Time.time;
                    }
                    if (deltaHeight <= 0)
                    {
                        deltaHeight = 0;
                        nextState2 = State2.Login;
                    }
                    oldHeight = rect.height - client.height;
                    rect.height = 200 + deltaHeight;
                    client.height = rect.height - oldHeight;
                    rect.y = (Game.screenHeight - rect.height) / 2;
                    OnGUI_Content(false);
                    OnGUI_Bottom(login_btns, false, false, false);
                    break;
            }
        }

        private void OnGUI_Content(bool enabled)
        {
            // Layout: the description at the top, the username row at y 60, the password row at
            // 84, then the confirm row at 108.
            Rect r = new Rect(0, 0, client.width, 55);
            GUI2X.Label(r, "Cylero account will be your primary account to login this game. You can play multiple characters with different Cylero accounts.", GUIStyles.textFieldWhite);

            r.y = 60;
            r.height = 20;
            r.width = 80;
            GUI2X.Label(r, "Username: ", GUIStyles.textFieldWhite);
            r.x = r.xMax;
            r.width = client.width - r.x;
            // GUI.enabled is reset to true after each field, so only the input fields follow the
            // enabled flag.
            GUI.enabled = enabled;
            username = GUI2X.TextField(r, username, textfieldStyle);
            GUI.enabled = true;

            r.x = 0;
            r.width = 80;
            r.y += 24;
            GUI2X.Label(r, "Password: ", GUIStyles.textFieldWhite);
            r.x = r.xMax;
            r.width = client.width - r.x;
            GUI.enabled = enabled;
            password = GUI2X.PasswordField(r, password, '*', textfieldStyle);
            GUI.enabled = true;

            r.y = r.yMax + 4;
            if (deltaHeight > 0)
            {
                r.x = 0;
                r.width = client.width;
                r.height = deltaHeight;
                // The group is deltaHeight high, so during the animation it clips the 20-high
                // confirm row and reveals it gradually.
                GUI2X.BeginGroup(r);
                Rect r2 = new Rect(0, 0, 80, 20);
                GUI2X.Label(r2, "Confirm: ", GUIStyles.textFieldWhite);
                r2.x = r2.xMax;
                r2.width = client.width - r2.x;
                GUI.enabled = enabled;
                confirm = GUI2X.PasswordField(r2, confirm, '*', textfieldStyle);
                GUI.enabled = true;
                GUI2X.EndGroup();
                r.y += deltaHeight;
            }
        }
    }
}
