/*
 * Shows a centred 408 by 220 window asking the player to rate the game in the platform's store for
 * a reward of in-game currency. Each frame draws Cancel and Rate buttons at the bottom right, the
 * hint in a ScrollLabel, and the reward as a plus sign followed by one digit image per decimal
 * digit. Rate opens the store page chosen by platform, subscribes On_My_GameComment and sends
 * My_GameComment; that handler unsubscribes itself, shows the points the server reports on success
 * and closes the window.
 */
using System;
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI.Share
{
    public class RateUI : WindowUI
    {
        private ScrollLabel descLabel;
        private Texture2D[] numImg;
        private Texture2D addImg;

        private GUIStyle textStyleL;
        private GUIStyle btnStyle;
        private GUIStyle btnStyle2;

        private GUIStyle bg;
        private GUIStyle shadow;

        string hintStr;
        /// <summary>
        /// Drawn digit by digit in OnWindow, where each character is parsed as a decimal digit, so
        /// it must stay non-negative.
        /// </summary>
        int  point;   

        public RateUI()
        {
            Rect rect= new Rect();
            point = 100;
            // Android gets the Android Market wording; every other platform, the editor included,
            // gets the iTunes wording.
            if (Application.platform == RuntimePlatform.Android)
            {
                hintStr = "Rate World of Star on Android Market and get {Point} C in game!".Replace("{Point}", "100");
            }
            else
            {
                hintStr = "Rate World of Star on iTunes and get {Point} C in game!".Replace("{Point}", "100");
            }
            
            rect.width = 408;
            rect.height = 220;
            // FloorToInt keeps the corner on whole units, e.g. a 960 by 640 screen gives x = 276
            // and y = 210.
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
            Init(rect, string.Empty);
        }

        protected override void Init(Rect rect, string title)
        {
            bg = new GUIStyle();
            bg.normal.background = GUI2X.Load("gui/userEvent/bg");
            shadow = new GUIStyle();
            base.Init(rect, title);
            descLabel = new ScrollLabel();

            addImg = GUI2X.Load("gui/userEvent/add");
            // numImg[d] holds the image for digit d, 0 to 9, which OnWindow indexes with each
            // parsed character.
            numImg = new Texture2D[10];
            for (int i = 0; i < numImg.Length; i++)
            {
                numImg[i] = GUI2X.Load("gui/userEvent/" + i);
            }

            textStyleL = new GUIStyle(GUIStyles.textFieldWhite);
            textStyleL.alignment = TextAnchor.MiddleLeft;
            textStyleL.clipping = TextClipping.Overflow;

            btnStyle = new GUIStyle();
            btnStyle.normal.background = GUI2X.Load("gui/userEvent/btn");
            btnStyle.normal.textColor = GUIStyles.ColorNormal;
            btnStyle.active.background = GUI2X.Load("gui/userEvent/btnDown");
            btnStyle.active.textColor = GUIStyles.ColorNormal;
            // The on state reuses the pressed background with white text.
            btnStyle.onNormal.background = btnStyle.active.background;
            btnStyle.onNormal.textColor = Color.white;
            btnStyle.alignment = TextAnchor.MiddleCenter;
            btnStyle.border = new RectOffset(5, 9, 5, 9);
            btnStyle.font = GUIStyles.midFont;
            btnStyle.margin = GUI2X.GetRectOffset(new RectOffset(4, 4, 4, 4));
            btnStyle.wordWrap = true;

            btnStyle2 = new GUIStyle();
            btnStyle2.normal.background = GUI2X.Load("gui/userEvent/btn2");
            btnStyle2.normal.textColor = GUIStyles.ColorNormal;
            btnStyle2.active.background = GUI2X.Load("gui/userEvent/btnDown2");
            btnStyle2.active.textColor = GUIStyles.ColorNormal;
            btnStyle2.onNormal.background = btnStyle2.active.background;
            btnStyle2.onNormal.textColor = Color.white;
            btnStyle2.alignment = TextAnchor.MiddleCenter;
            btnStyle2.border = new RectOffset(5, 9, 5, 9);
            btnStyle2.font = GUIStyles.midFont;
            btnStyle2.margin = GUI2X.GetRectOffset(new RectOffset(4, 4, 4, 4));
            btnStyle2.wordWrap = true;
        }

        public override bool OnGUI(bool enabled)
        {
            // Passes the custom background and an empty shadow style to the base window drawing.
            return base.OnGUI(enabled, bg, shadow);
        }

        protected override void OnWindow(bool enabled)
        {
            GUI.enabled = enabled;
            // Anchored to the bottom-right of the client area; the Rate button then moves left by
            // one button width plus 4.
            Rect rect = new Rect(client.width - 135, client.height - 62, 112, 32);
            if (SoundButton.OnGUI(rect, "Cancel", btnStyle2))
            {
                // Cancel closes only while the window is enabled.
                if (enabled)
                {
                    Close();
                }
            }
            rect.x = rect.x - rect.width - 4;

            if (SoundButton.OnGUI(rect, "Rate", btnStyle))
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    NativeBinding.openUrl("https://market.android.com/details?id=com.calranix.wos");
                }
                else
                {
                    NativeBinding.openUrl("itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=439608299");
                }
                // Subscribes before sending so the handler is in place when the reply comes back.
                GameData.gameData.OnSendCmdReturn += On_My_GameComment;
                GameData.gameData.SendCmd(GameCmd.My_GameComment, false);
            }  
            // Turns GUI back on so the hint and digits draw undimmed; descLabel still receives
            // enabled to decide whether dragging scrolls.
            GUI.enabled = true;
            rect = new Rect(20, 32, 245, 80);
            descLabel.OnGUI(rect, hintStr, new RectOffset(8, 8, 8, 8), null, textStyleL, enabled);
            Rect itemRect = new Rect(325, 30, 38, 48);
            string p = point.ToString();
            // Shifts the first digit left by half the row width: for 100, three digits at a 33
            // step give 49.5, so digits start at 275.5 and the plus sign sits 14 left of that.
            itemRect.x -= p.Length / 2f * (itemRect.width - 5);
            
            Rect addRect = new Rect(itemRect.x - 14, itemRect.y + 15, 18, 18);
            GUI2X.DrawTexture(addRect, addImg);
            string str = p;
            for (int i = 0; i < str.Length; i++)
            {
                var c = str[i];
                GUI2X.DrawTexture(itemRect, numImg[int.Parse(c.ToString())]);
                // The step is the width minus 5, so neighbouring digit images overlap by 5.
                itemRect.x += itemRect.width - 5;
            }
        }

        /// <summary>
        /// Ignores replies to other commands; on the My_GameComment reply it unsubscribes first, so
        /// later replies aren't handled again, then closes whatever the result code.
        /// </summary>
        private void On_My_GameComment(GameEventArgs args)
        {
            
            if (args.cmd == GameCmd.My_GameComment)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_GameComment;
                // Code "0" is success; the reward shown comes from the reply's UserComment/Point
                // element.
                if (args.code == "0")
                {
                    int count= args.data.Element("UserComment").Element("Point").Int32Value();
                    MessageBox.Show("You have gained " + count + " C in game!", null, null, new string[] { "OK" });
                }
                Close();
            }
        }
    }
}
