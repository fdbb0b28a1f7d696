/*
 * Asks for a new hero name and hands it to the points dialog that pays for and sends the rename.
 * The field starts with the hero's current name when the city and hero are found in the cached
 * user data; otherwise it starts empty. Rename rejects blank input, opens ConsumeUI with the
 * trimmed name and closes this window at once, so the caller learns of success only through the
 * callback passed down here.
 */
using Data;
using Data.Classes;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// Text field for a hero's new name. The rename is paid through the points dialog (ConsumeUI,
    /// Hero_Rename), which sends the city, the hero and the name; the callback gets OK and the new
    /// name once the server accepts it.
    /// </summary>
    public class HeroRenameUI : WindowUIEx
    {
        private const string BTN_RENAME = "Rename";
        private const string BTN_CANCEL = "Cancel";
        private string[] btns = new string[] { BTN_RENAME, BTN_CANCEL };

        private int cityID;
        private int heroID;
        private UIResult.Callback callback;
        private string heroName = string.Empty;
        private GUIStyle textfieldStyle;

        public HeroRenameUI(int cityID, int heroID, UIResult.Callback callback)
            : base(new Rect((Game.screenWidth - 280) / 2, (Game.screenHeight - 130) / 2, 280, 130), "Rename Hero")
        {
            this.cityID = cityID;
            this.heroID = heroID;
            this.callback = callback;

            CityData city;
            HeroData hero;
            if (GameData.gameData.userData.Citys.TryGetValue(cityID, out city) && city.Heros.TryGetValue(heroID, out hero))
            {
                heroName = hero.HeroName;
            }

            // A plain style built here instead of the skin's text field: left-aligned, no
            // wrapping, and a 3-pixel border on the background so the image stretches around its
            // edges.
            textfieldStyle = new GUIStyle();
            textfieldStyle.font = GUIStyles.midFont;
            textfieldStyle.normal.background = (Texture2D)Resources.Load("gui/textfield/bg");
            textfieldStyle.normal.textColor = Color.white;
            textfieldStyle.alignment = TextAnchor.MiddleLeft;
            textfieldStyle.border = new RectOffset(3, 3, 3, 3);
            textfieldStyle.padding = new RectOffset(4, 4, 0, 0);
            textfieldStyle.wordWrap = false;
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            // A 36 high frame centred above the bottom bar, as in GuildCreateUI.
            Rect r = new Rect(0, (client.height - 38 - 36) / 2, client.width, 36);
            GUI2X.BeginGroup(r, frameStyle);
            Rect r2 = new Rect(4, 0, 80, r.height);
            GUI2X.Label(r2, "New name: ", textStyleL);
            r2.x = r2.xMax;
            r2.width = r.width - r2.x - 4;
            // A y of 8 and a height of 20 centre the field in the 36-high frame, with 8 above and
            // 8 below.
            r2.y = 8;
            r2.height = 20;
            GUI.enabled = enabled;
            heroName = GUI2X.TextField(r2, heroName, textfieldStyle);
            GUI.enabled = true;
            GUI2X.EndGroup();

            switch (OnGUI_Bottom(btns, enabled, enabled))
            {
                case BTN_RENAME:
                    if (heroName.Trim().Length == 0)
                    {
                        MessageBox.Show("Please enter a name.", null, null, "OK");
                    }
                    else
                    {
                        // Trimmed once and captured, so the callback reports the same name the
                        // server was sent, even if heroName changes afterwards.
                        string newName = heroName.Trim();
                        new ConsumeUI(PointFuncData.FuncIDs.Hero_Rename, (e) =>
                        {
                            if (e.code == "0" && callback != null)
                            {
                                callback(new UIResult(UIResult.CMD.OK, newName));
                            }
                        }, cityID, heroID, newName).AddToPopup();
                        // Closes without waiting for the reply; the callback runs only on a reply
                        // with code 0, so the caller hears nothing of a rename that fails.
                        Close();
                    }
                    break;
                case BTN_CANCEL:
                    Close();
                    break;
            }
        }
    }
}
