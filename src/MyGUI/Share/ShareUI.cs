/*
 * Shows a centred 408 by 220 window offering in-game currency for sharing a message on Facebook or
 * Twitter, either for a user event or as the daily share. A network button opens FBPostUI or
 * TTPostUI at once if logged in, or after a successful login; that window's callback, on success,
 * subscribes a reply handler and sends My_EventShare when ID is positive or My_DailyShare
 * otherwise. Each handler reacts only to its own command, unsubscribes itself and, on code "0",
 * hides that network's button and reports the points. The hint and digit-image reward are drawn as
 * in RateUI.
 */
using System;
using UnityEngine;
using Data;
using Data.Classes;
using SystemUI;

namespace MyGUI.Share
{   
    public class ShareUI : WindowUI
    {
        /// <summary>
        /// Above zero selects the event-share path in both callbacks; the daily-share constructor
        /// sets it to 0.
        /// </summary>
        private int ID;
        /// <summary>
        /// Key into EnvUserEvent and the value returned in the Close result.
        /// </summary>
        private int eventID;
        private ScrollLabel descLabel;

        private UIResult.Callback callback;
        private Texture2D facebookIcon;
        private Texture2D twitterIcon;
        private Texture2D[] numImg;
        private Texture2D addImg;

        private GUIStyle textStyleL;
        private GUIStyle btnStyle;
        private GUIStyle btnStyle2;

        private GUIStyle bg;
        private GUIStyle shadow;

        /// <summary>
        /// Cleared by a successful share reply, which removes that network's button from the next
        /// frame on.
        /// </summary>
        private bool showFacebook;
        private bool showTwitter;
        /// <summary>
        /// True only for event shares; it gates the UserEventSaveUtil records.
        /// </summary>
        private bool saveFlag;

        string hintStr;
        string shareStr;
        /// <summary>
        /// Drawn digit by digit with each character parsed as a decimal digit, so it must stay
        /// non-negative.
        /// </summary>
        int point;

        /// <summary>
        /// Event share: text and reward come from the user event data for eventID, and
        /// showFacebook and showTwitter choose which buttons appear.
        /// </summary>
        public ShareUI(int ID, int eventID,bool showFacebook,bool showTwitter, UIResult.Callback callback)
        {
            this.callback = callback;
            this.ID = ID;
            this.eventID = eventID;
            this.showFacebook=showFacebook;
            this.showTwitter = showTwitter;
            saveFlag = true;
            Rect rect= new Rect();
            // Hint, reward and share text all come from this event's entry, so eventID must name
            // an existing one.
            UserEventResData eventData = GameData.gameData.envData.EnvUserEvent[eventID];

            rect.width = 408;
            rect.height = 220;
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
            // Records the event with the server date's short form as soon as the window is built,
            // before any share happens.
            if (saveFlag)
            {
                UserEventSaveUtil.Add(ID, eventID, GameData.gameData.ServerTime.ToShortDateString());
            }
            // The {Point} marker in the hint becomes the event's reward, e.g. "get {Point} C" with
            // Point 50 reads "get 50 C".
            hintStr = eventData.Hint.Replace("{Point}", eventData.Point.ToString());
            point = eventData.Point;
            shareStr = eventData.Share;
            
           
            Init(rect, string.Empty);
        }

        /// <summary>
        /// Daily share: both networks shown, ID 0 so the callbacks send My_DailyShare, nothing
        /// recorded, and the reward is DailySharePoint from the environment parameters.
        /// </summary>
        public ShareUI(UIResult.Callback callback)
        {

            this.callback = callback;
            Rect rect= new Rect();
            ID = 0;
            eventID = 0;
            showFacebook = true;
            showTwitter = true;
            saveFlag = false;
            point = GameData.gameData.envData.Params.DailySharePoint;
            shareStr = "I'm playing World of Star, It's a fun game, try it please, lte's play it together!";
            hintStr = "Share this game on Facebook or Twitter, and get free {Point} C in game!".Replace("{Point}", GameData.gameData.envData.Params.DailySharePoint.ToString());
            

            rect.width = 408;
            rect.height = 220;
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
            Init(rect, string.Empty);
          
            
        }

        /// <summary>
        /// Loads the same window assets as RateUI plus the two network icons; numImg[d] holds the
        /// image for digit d.
        /// </summary>
        protected override void Init(Rect rect, string title)
        {
            bg = new GUIStyle();
            bg.normal.background = GUI2X.Load("gui/userEvent/bg");
            shadow = new GUIStyle();
            base.Init(rect, title);
            descLabel = new ScrollLabel();
            facebookIcon = Resources.Load("icon/facebook", typeof(Texture2D)) as Texture2D;
            twitterIcon = Resources.Load("icon/twitter", typeof(Texture2D)) as Texture2D;

            addImg = GUI2X.Load("gui/userEvent/add");
            numImg = new Texture2D[10];
            for (int i = 0; i < numImg.Length; i++)
            {
                numImg[i] = GUI2X.Load("gui/userEvent/" + i);
            }

            textStyleL = new GUIStyle(GUIStyles.textFieldWhite);
            textStyleL.alignment = TextAnchor.MiddleLeft;
            textStyleL.clipping = TextClipping.Overflow;
            
            btnStyle = new GUIStyle();
            btnStyle.normal.background =  Resources.Load("gui/userEvent/btn", typeof(Texture2D)) as Texture2D;
            btnStyle.normal.textColor = GUIStyles.ColorNormal;
            btnStyle.active.background =Resources.Load("gui/userEvent/btnDown", typeof(Texture2D)) as Texture2D;
            btnStyle.active.textColor = GUIStyles.ColorNormal;
            btnStyle.alignment = TextAnchor.MiddleCenter;
            btnStyle.border = new RectOffset(3, 3, 3, 5);
            btnStyle.font = GUIStyles.midFont;
            // Copies GUIStyles.button2 and only swaps backgrounds, border, alignment and font, so
            // its text colours come from that shared style.
            btnStyle2 = new GUIStyle(GUIStyles.button2);
            btnStyle2.normal.background = Resources.Load("gui/userEvent/btn2", typeof(Texture2D)) as Texture2D;
            btnStyle2.active.background = Resources.Load("gui/userEvent/btnDown2", typeof(Texture2D)) as Texture2D;
            btnStyle2.alignment = TextAnchor.MiddleCenter;
            btnStyle2.border = new RectOffset(3, 3, 3, 5);
            btnStyle2.font = GUIStyles.midFont;
          
        }

        public override bool OnGUI(bool enabled)
        {
            return base.OnGUI(enabled, bg, shadow);
        }

        protected override void OnWindow(bool enabled)
        {
            GUI.enabled = enabled;
            // Buttons are laid out right to left from Cancel: each shown network button moves rect
            // left by its width plus 4, so with Twitter hidden the Facebook button takes its
            // place.
            Rect rect = new Rect(client.width - 135, client.height - 62, 112, 32);
            if (SoundButton.OnGUI(rect, "Cancel", btnStyle2))
            {
                // Cancel acts only while enabled and reports UIResult.CMD.Close carrying eventID.
                if (enabled)
                {
                    Close();
                    if (callback != null)
                    {
                        callback(new UIResult(UIResult.CMD.Close, eventID));
                    }
                }
            }
            if (showTwitter)
            {
                rect.x = rect.x - rect.width - 4;
                // The leading spaces leave room for the icon drawn over the button's left side.
                if (SoundButton.OnGUI(rect, "  Twitter", btnStyle))
                {
                        if (AccountData.twitter.Logined)
                        {
                            new TTPostUI(shareStr, TwitterkCallback).AddToPopup();
                        }
                        else
                        {
                            // The post window opens only if the account is logged in when the
                            // login action completes, so a failed or cancelled login shows
                            // nothing.
                            AccountData.twitter.Login(() =>
                            {
                                if (AccountData.twitter.Logined)
                                {
                                    new TTPostUI(shareStr, TwitterkCallback).AddToPopup();
                                }
                            });
                        }
               }
                // Drawn after the button so the icon sits on top of it.
                GUI2X.DrawTexture(new Rect(rect.x + 10, rect.y + 6, 20, 20), twitterIcon);
            }
            if (showFacebook)
            {
                rect.x = rect.x - rect.width - 4;
                if (SoundButton.OnGUI(rect, "      Facebook", btnStyle))
                {
                        if (AccountData.facebook.Logined)
                        {
                            new FBPostUI(shareStr, FacebookCallback).AddToPopup();
                        }
                        else
                        {
                            AccountData.facebook.Login(() =>
                            {
                                if (AccountData.facebook.Logined)
                                {
                                    new FBPostUI(shareStr, FacebookCallback).AddToPopup();
                                }
                            });
                        }

                }
                GUI2X.DrawTexture(new Rect(rect.x + 10, rect.y + 6, 20, 20), facebookIcon);
            }
            // Turns GUI back on so the hint and reward draw undimmed; descLabel still receives
            // enabled to decide whether dragging scrolls.
            GUI.enabled = true;
            rect = new Rect(20, 32, 245, 80);
            descLabel.OnGUI(rect, hintStr, new RectOffset(8, 8, 8, 8), null, textStyleL, enabled);
            Rect itemRect = new Rect(325, 30, 38, 48);
            string p = point.ToString();
            // For a two-digit reward such as 50 the shift is 2 / 2 * 33 = 33, so digits start at
            // 292 and the plus sign at 278.
            itemRect.x -= p.Length / 2f * (itemRect.width - 5);
            
            Rect addRect = new Rect(itemRect.x - 14, itemRect.y + 15, 18, 18);
            GUI2X.DrawTexture(addRect, addImg);
            string str = p;
            for (int i = 0; i < str.Length; i++)
            {
                var c = str[i];
                GUI2X.DrawTexture(itemRect, numImg[int.Parse(c.ToString())]);
                itemRect.x += itemRect.width - 5;
            }
        }
            //For Login Share
        private void FacebookCallback(bool success)
            {
                // Called by FBPostUI; false (logout or close) sends nothing. The reply handler is
                // subscribed before the command so it is in place when the reply arrives.
                if (success)
                {
                    // An event share sends the ID with "Facebook"; the daily share sends the
                    // lower-case "facebook".
                    if (ID > 0)
                    {
                        GameData.gameData.OnSendCmdReturn += Facebook_OnSendCmdReturn;
                        GameData.gameData.SendCmd(GameCmd.My_EventShare, false, ID, "Facebook");
                    }
                    else
                    {
                        GameData.gameData.OnSendCmdReturn += Facebook_OnMyDailyShar;
                        GameData.gameData.SendCmd(GameCmd.My_DailyShare, false, "facebook");
                    }
                }
            }

            private void TwitterkCallback(bool success)
            {
                // Same flow as FacebookCallback for TTPostUI, with the Twitter handlers and
                // network names.
                if (success)
                {
                    if (ID > 0)
                    {
                        GameData.gameData.OnSendCmdReturn += Twitter_OnSendCmdReturn;
                        GameData.gameData.SendCmd(GameCmd.My_EventShare, false, ID, "Twitter");
                    }
                    else
                    {
                        GameData.gameData.OnSendCmdReturn += Twitter_OnMyDailyShar;
                        GameData.gameData.SendCmd(GameCmd.My_DailyShare, false, "twitter");
                    }
                }
            }

            private void Twitter_OnMyDailyShar(GameEventArgs args)
            {
                // Acts on the first My_DailyShare reply only and unsubscribes; CheckShare(null)
                // runs whatever the code.
                if (args.cmd== GameCmd.My_DailyShare)
                {
                    GameData.gameData.OnSendCmdReturn -= Twitter_OnMyDailyShar;
                    SystemBtns.systemBtns.CheckShare(null);
                    if (args.code == "0")
                    {
                        // On success the Twitter button is hidden; AddPoint then picks the
                        // message, e.g. 0 gives plain "Share succeeded.".
                        showTwitter = false;
                        int count = args.data.Element("UserDailyShare").Element("AddPoint").Int32Value();
                        if (count > 0)
                        {
                            MessageBox.Show("Share succeeded. You have gained " + count + " C in game!", null, null, new string[] { "OK" });
                            
                        }
                        else
                        {
                            MessageBox.Show("Share succeeded.", null, null, new string[] { "OK" });

                        }
                    }
                }
            }
            private void Facebook_OnMyDailyShar(GameEventArgs args)
            {
                // Same as Twitter_OnMyDailyShar, but hides the Facebook button.
                if (args.cmd == GameCmd.My_DailyShare)
                {
                    GameData.gameData.OnSendCmdReturn -= Facebook_OnMyDailyShar;
                    SystemBtns.systemBtns.CheckShare(null);
                    if (args.code == "0")
                    {
                        showFacebook = false;
                        int count = args.data.Element("UserDailyShare").Element("AddPoint").Int32Value();
                        if (count>0)
                        {
                            MessageBox.Show("Share succeeded. You have gained " + count + " C in game!", null, null, new string[] { "OK" });
                        }
                        else
                        {
                            MessageBox.Show("Share succeeded.", null, null, new string[] { "OK" });
                        }
                    }
                }
            }
            private void Facebook_OnSendCmdReturn(GameEventArgs args)
            {
                if (args.cmd == GameCmd.My_EventShare)
                {
                    GameData.gameData.OnSendCmdReturn -= Facebook_OnSendCmdReturn;
                    // Records the network for this event whenever saveFlag is set, before the
                    // result code is checked.
                    if (saveFlag)
                    {
                        UserEventSaveUtil.Add(ID, eventID, "Facebook");
                    }
                    if (args.code == "0")
                    {
                        showFacebook = false;
                        // Event shares read Point from UserEventShare, while daily shares read
                        // AddPoint from UserDailyShare.
                        int count = args.data.Element("UserEventShare").Element("Point").Int32Value();
                        if(count>0)
                        {
                            MessageBox.Show("Share succeeded. You have gained " + count + " C in game!", null, null, new string[] { "OK" });
                        }
                        else
                        {
                            MessageBox.Show("Share succeeded.", null, null, new string[] { "OK" });

                        }
                    }
                }
            }

            private void Twitter_OnSendCmdReturn(GameEventArgs args)
            {
                // Twitter counterpart of Facebook_OnSendCmdReturn: records "Twitter" and hides the
                // Twitter button on success.
                if (args.cmd == GameCmd.My_EventShare)
                {
                    GameData.gameData.OnSendCmdReturn -= Twitter_OnSendCmdReturn;
                    if (saveFlag)
                    {
                        UserEventSaveUtil.Add(ID, eventID, "Twitter");
                    }
                    if (args.code == "0")
                    {
                        showTwitter = false;
                        int count = args.data.Element("UserEventShare").Element("Point").Int32Value();
                        if(count>0)
                        {
                            MessageBox.Show("Share succeeded. You have gained " + count + " C in game!", null, null, new string[] { "OK" });
                        }
                        else
                        {
                            MessageBox.Show("Share succeeded.", null, null, new string[] { "OK" });

                        }
                    }
                }
            }
    }
}
