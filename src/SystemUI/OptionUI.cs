/*
 * Builds a centred 200×216 options window whose rows come from a list of keys. The list drawer
 * calls back once per key, and a switch on that key draws a sound button that flips a setting in
 * SaveData.saveData, opens another popup, starts a social login or switches to the login scene.
 * Lite mode draws only the shorter btns2 list, and a Close button in the window's bottom bar
 * closes it.
 */
using UnityEngine;
using Data.Classes;

namespace SystemUI {
    public class OptionUI : MyGUI.WindowUIEx {
        /// <summary>
        /// Each constant is the switch key in OnWindow. For Purchase, Facebook, Twitter and Logout
        /// it is also the button caption, while toggle rows append their state to it.
        /// </summary>
        const string Purchase = "Purchase";
        const string Bgm = "Bgm";
        const string SE = "SE";
        const string Notification = "Notification";
        const string ShowBuildingLv = "Show building's level";
        const string Facebook = "Facebook";
        const string Twitter = "Twitter";
        const string Logout = "Logout";

        Texture2D facebookIcon, twitterIcon;

        MyGUI.VList list = new MyGUI.VList(32, 4);

        /// <summary>
        /// Notification appears only when running as an iPhone player. Other platforms get the same
        /// list without it.
        /// </summary>
        public System.Collections.Generic.List<string> btns = new System.Collections.Generic.List<string>(
            Application.platform == RuntimePlatform.IPhonePlayer ?
                new string[] {
                Purchase, ShowBuildingLv,Bgm,SE,Notification, Facebook, Twitter, Logout
                } : new string[] {
                Purchase, ShowBuildingLv,Bgm,SE,Facebook, Twitter, Logout
            }
        );

        /// <summary>
        /// Used instead of btns when lite is true, so there are no purchase, level display,
        /// notification or logout rows.
        /// </summary>
        public System.Collections.Generic.List<string> btns2 = new System.Collections.Generic.List<string>(new string[] {
                Bgm,SE, Facebook, Twitter
        });
        bool lite;

        /// <summary>
        /// Centres the window: on a 480×320 screen, x = (480−200)&gt;&gt;1 = 140 and y =
        /// (320−216)&gt;&gt;1 = 52.
        /// </summary>
        public OptionUI(bool lite)
            : base(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight - 216) >> 1,
                200, 216), "Option") {
            this.lite = lite;

            facebookIcon = (Texture2D)Resources.Load("icon/facebook", typeof(Texture2D));
            twitterIcon = (Texture2D)Resources.Load("icon/twitter", typeof(Texture2D));
        }

        public OptionUI()
            : this(false) {

        }

        protected override void OnWindow(bool enabled) {
            base.OnWindow(enabled);
            // Leaves 38 pixels at the bottom of the client area for the Close bar drawn by
            // OnGUI_Bottom below.
            Rect r = new Rect(0, 0, client.width, client.height - 38);

            list.OnGUI(enabled, r, lite ? btns2 : btns, (enabled2, clip, r1, data) => {
                // The list decides per row whether the row is enabled. GUI.enabled is set here and
                // restored to true after the switch, so the state does not carry into the next row
                // or the bottom bar.
                GUI.enabled = enabled2;
                switch (data) {
                    case Purchase:
                        if (MyGUI.SoundButton.OnGUI(r1, Purchase, GUIStyles.button2)) {
                            new MyGUI.StoreUI().AddToPopup();
                        }
                        break;
                    case ShowBuildingLv:
                        if (MyGUI.SoundButton.OnGUI(r1, ShowBuildingLv + (SaveData.saveData.ShowBuildingLv ? "  On" : "  Off"), GUIStyles.button)) {
                            SaveData.saveData.ShowBuildingLv = !SaveData.saveData.ShowBuildingLv;
                        }
                        break;
                    case Bgm:
                        // The caption is taken from Game.bgmSource.mute, not from the saved Bgm
                        // flag that the click toggles. The SE row below works the same way with
                        // Game.sfxSource.
                        if (MyGUI.SoundButton.OnGUI(r1, Game.bgmSource.mute ? "Bgm  Off" : "Bgm  On", GUIStyles.button)) {
                            SaveData.saveData.Bgm = !SaveData.saveData.Bgm;
                        }
                        break;
                    case SE:
                        if (MyGUI.SoundButton.OnGUI(r1, Game.sfxSource.mute ? "SE  Off" : "SE  On", GUIStyles.button)) {
                            SaveData.saveData.Sfx = !SaveData.saveData.Sfx;
                        }
                        break;
                    case Notification: {
                            int c = SaveData.saveData.Notification;
                            if (MyGUI.SoundButton.OnGUI(r1, c == 0 ? "Notification  Off" : c == 1 ? "Notification  On" : "Notification  Daytime", GUIStyles.button)) {
                                // Cycles 0 Off → 1 On → 2 Daytime → back to 0, then calls
                                // NativeUnit.Update after storing the new value.
                                SaveData.saveData.Notification = (c + 1) % 3;
                                NativeUnit.Update();
                            }
                        }
                        break;
                    case Facebook:
                        if (MyGUI.SoundButton.OnGUI(r1, Facebook, GUIStyles.button)) {
                            // When already logged in, a click opens a post window with empty text.
                            // Otherwise the click only starts the login and no post window is
                            // opened.
                            if (Data.AccountData.facebook.Logined) {
                                new MyGUI.FBPostUI(string.Empty, null).AddToPopup();
                            } else {
                                Data.AccountData.facebook.Login(null);
                            }
                        }
                        // The icon is drawn after the button so it sits on top, 8 px in and 6 px
                        // down from the row's corner.
                        GUI2X.DrawTexture(new Rect(r1.x + 8, r1.y + 6, 20, 20), facebookIcon);
                        break;
                    case Twitter:
                        if (MyGUI.SoundButton.OnGUI(r1, Twitter, GUIStyles.button)) {
                            if (Data.AccountData.twitter.Logined) {
                                new MyGUI.TTPostUI(string.Empty, null).AddToPopup();
                            } else {
                                Data.AccountData.twitter.Login(null);
                            }
                        }
                        GUI2X.DrawTexture(new Rect(r1.x + 8, r1.y + 6, 20, 20), twitterIcon);
                        break;
                    case Logout:
                        if (MyGUI.SoundButton.OnGUI(r1, Logout, GUIStyles.button)) {
                            Game.game.ChangeScene(new Scene.Login.LoginScene(), null);
                        }

                        break;
                }
                GUI.enabled = true;
            }, blankStyle);

            // The bottom bar returns the caption of the clicked button, and Close is the only one
            // here.
            if (OnGUI_Bottom(new string[] { "Close" }, new bool[] { enabled }) == "Close") {
                Close();
            }
        }
    }
}
