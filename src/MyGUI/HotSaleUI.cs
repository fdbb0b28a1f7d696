/*
 * Shows a centred sale popup that counts down to an end time against the server clock, drawing
 * hours, minutes, seconds and hundredths with digit textures and colon images. The countdown is
 * recomputed on every window draw, and the window closes itself once the end time passes or its
 * close button is pressed. For the AddPointRate type, a store button also opens the store popup
 * and closes this one.
 */
using UnityEngine;

namespace MyGUI
{
    public class HotSaleUI: WindowUIEx
    {
        private Texture2D img;
        private System.DateTime eTime;
        private Texture2D[] numImg;
        private Texture colonImg;
        private GUIStyle bg;
        private GUIStyle shadow;
        private GUIStyle closeStyle;
        private GUIStyle storeStyle;
        private string type;

        public HotSaleUI(Texture2D img, System.DateTime eTime, string type)
        {
            this.img = img;
            this.eTime = eTime;
            this.type = type;

            // An end time already in the past closes the window at once and skips loading the
            // digit and colon textures.
            if(this.eTime < Data.GameData.gameData.ServerTime)
            {
                Close();
            }
            else
            {
                this.colonImg = GUI2X.Load("gui/hotSale/colon");
                // Index i holds the texture for digit i, so a character's numeric value picks its
                // image.
                this.numImg = new Texture2D[10];
                for(int i = 0; i < this.numImg.Length; i++)
                {
                    this.numImg[i] = GUI2X.Load("gui/hotSale/" + i);
                }
            }

            Rect rect;
            rect = new Rect();
            rect.width = 415;
            rect.height = 210;
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
            bg = new GUIStyle();
            bg.normal.background = img;
            shadow = new GUIStyle();
            closeStyle = new GUIStyle();
            closeStyle.normal.background = (Texture2D)Resources.Load("gui/hotSale/close", typeof(Texture2D));
            closeStyle.active.background = (Texture2D)Resources.Load("gui/hotSale/close_down", typeof(Texture2D));
            storeStyle = new GUIStyle();
            storeStyle.normal.background = (Texture2D)Resources.Load("gui/hotSale/store", typeof(Texture2D));
            storeStyle.active.background = (Texture2D)Resources.Load("gui/hotSale/store_down", typeof(Texture2D));
            // The window is 415 by 210, centred on screen with its position rounded down.
            Init(rect, string.Empty);
        }

        public override bool OnGUI(bool enabled)
        {
            return base.OnGUI(enabled, bg, shadow);
        }

        protected override void OnGUIStart(bool enabled)
        {
            base.OnGUIStart(enabled);

            GUI.enabled = enabled;
            // The close button is 24 units square, placed 36 units in from the right edge of the
            // window.
            if(SoundButton.OnGUI(new Rect(this.rect.width - 36, 12, 24, 24), string.Empty, this.closeStyle))
            {
                Close();
            }
        }

        protected override void OnWindow(bool enabled)
        {
            if(!IsClosingOrClosed)
            {
                System.TimeSpan ts = eTime - Data.GameData.gameData.ServerTime;
                if(ts.TotalMilliseconds < 0)
                {
                    Close();
                }
                else
                {
                    // Hours use TotalHours, so a span over a day keeps counting up instead of
                    // wrapping; hundredths come from milliseconds divided by ten, giving 0 to 99.
                    // Each field is zero-padded to at least two digits.
                    string h = ((int)ts.TotalHours).ToString();
                    string m = ts.Minutes.ToString();
                    string s = ts.Seconds.ToString();
                    string ms = (ts.Milliseconds / 10).ToString();
                    h = h.Length < 2 ? "0" + h : h;
                    m = m.Length < 2 ? "0" + m : m;
                    s = s.Length < 2 ? "0" + s : s;
                    ms = ms.Length < 2 ? "0" + ms : ms;

                    int numValueWidth = 41;
                    int commaValueWidth = 40;

                    // Each colon overlaps its neighbours by 10 units on each side, adding a net
                    // 20, and hundredths are half width. For 1h 5m 3s 450ms: 82+20+82+20+82+41 =
                    // 327, which is then centred in the client area.
                    int totalWidth = h.Length * numValueWidth + commaValueWidth - 20 + m.Length * numValueWidth + commaValueWidth - 20 + s.Length * numValueWidth + ms.Length * numValueWidth / 2;
                    Rect numRect = new Rect((this.client.width - totalWidth) / 2, 60, 41, 53);
                    Rect commaRect = new Rect(0, numRect.y, 40, 53);
                    foreach(char c in h)
                    {
                        GUI2X.DrawTexture(numRect, this.numImg[int.Parse(c.ToString())]);
                        numRect.x = numRect.xMax;
                    }
                    // The colon starts 10 units back over the last digit, and the next digit
                    // starts 10 units back into the colon.
                    commaRect.x = numRect.x - 10;
                    GUI2X.DrawTexture(commaRect, this.colonImg);
                    numRect.x = commaRect.xMax - 10;
                    foreach(char c in m)
                    {
                        GUI2X.DrawTexture(numRect, this.numImg[int.Parse(c.ToString())]);
                        numRect.x = numRect.xMax;
                    }
                    commaRect.x = numRect.x - 10;
                    GUI2X.DrawTexture(commaRect, this.colonImg);
                    numRect.x = commaRect.xMax - 10;
                    foreach(char c in s)
                    {
                        GUI2X.DrawTexture(numRect, this.numImg[int.Parse(c.ToString())]);
                        numRect.x = numRect.xMax;
                    }

                    // Hundredths are drawn at half size, aligned to the bottom half of the full
                    // digit row.
                    numRect.y = numRect.y + numRect.height / 2;
                    numRect.height = numRect.height / 2;
                    numRect.width = numRect.width / 2;
                    foreach(char c in ms)
                    {
                        GUI2X.DrawTexture(numRect, this.numImg[int.Parse(c.ToString())]);
                        numRect.x = numRect.xMax;
                    }

                    if(type == "AddPointRate")
                    {
                        GUI.enabled = enabled;
                        if(SoundButton.OnGUI(new Rect((this.client.width - 106) / 2, this.client.height - 39, 106, 39), string.Empty, this.storeStyle))
                        {
                            new StoreUI().AddToPopup();
                            Close();
                        }
                    }
                }
            }
        }
    }
}
