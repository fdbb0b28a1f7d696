/*
 * Sidebar for a blocked city spot, showing a ruin icon chosen by clazz, a Remove button and fixed
 * help text. Remove opens a ConsumeUI for the City_Open function with the city id and index. When
 * that dialog calls back, the sidebar passes CMD.Close to its own callback. setData lets one
 * instance be reused for another spot.
 */
using UnityEngine;

namespace MyGUI
{
    public class UnlockSidebar : SidebarBaseEx
    {
        private int cityID;
        private int clazz;
        private Texture icon;

        private UIResult.Callback callback;

        private int index;

        private Rect	nameRect;
        private Rect	iconRect;
        private Rect	lineRect;

        private GUIStyle nameStyle;

        private Rect	removeRect;

        private Rect    frameRect;

        private Rect labelRect;

        private ScrollLabel label;

        private GUIStyle lableStyle;

        public UnlockSidebar(int cityID, int index, int clazz, UIResult.Callback callback)
        {
            this.callback = callback;

            this.cityID = cityID;

            this.index = index;

            this.clazz = clazz;

            // Starts with its left edge at the screen's right edge, 200 wide and full screen
            // height.
            this.Init(new Rect(Game.screenWidth, 0, 200, Game.screenHeight));

            // A failed load leaves icon null, and OnSidebar then skips drawing it.
            icon = Resources.Load("gui/cityLock" + clazz) as Texture2D;

            label = new ScrollLabel();

            frameRect = new Rect(0, 0, rect.width, 68);
            iconRect = new Rect(4, 4, 60, 60);
            nameRect = new Rect(68, 4, 150, 16);
            lineRect = new Rect(0, 102, client.width, 4);
            // The label area starts 4 below the divider's bottom at 106, so at y 110, and takes
            // the rest of the client height.
            labelRect = new Rect(0, lineRect.yMax + 4, client.width, client.height - lineRect.yMax - 4);
            removeRect = new Rect(0, 72, client.width, 26);

            nameStyle = new GUIStyle();
            nameStyle.normal.textColor = Color.black;
            nameStyle.alignment = TextAnchor.MiddleLeft;
            nameStyle.clipping = TextClipping.Overflow;
            nameStyle.normal.textColor = GUIStyles.ColorSp;

            lableStyle = new GUIStyle(textStyleL);
            lableStyle.alignment = TextAnchor.UpperLeft;
        }

        public void setData(int cityID, int index, int clazz, UIResult.Callback callback)
        {
            this.cityID = cityID;

            this.index = index;

            this.callback = callback;

            // The icon is reloaded only when the class changes; cityID, index and callback are
            // always replaced.
            if (this.clazz != clazz)
            {
                this.clazz = clazz;
                icon = Resources.Load("gui/cityLock" + clazz) as Texture2D;
            }
        }

        protected override void OnSidebar(bool enabled)
        {
            base.OnSidebar(enabled);

            GUI2X.BeginGroup(frameRect, frameStyle);
            if (icon != null)
                GUI2X.DrawTexture(iconRect, icon);
            GUI2X.Label(nameRect, "Ruin", nameStyle);
            GUI2X.EndGroup();

            if (SoundButton.OnGUI(removeRect, "Remove" , GUIStyles.button2))
            {
                Game.game.popupManager.AddPopup(
                    new ConsumeUI(
                        Data.Classes.PointFuncData.FuncIDs.City_Open,
                        new ConsumeUI.Callback(CityOpenCallback),
                        cityID,
                        index
                        ));

            }

            GUI2X.Box(lineRect, string.Empty, lineStyle);

            label.OnGUI(labelRect, "The ruin block this place,you can't build here unless remove the ruin.", new RectOffset(8, 8, 8, 8), frameStyle, lableStyle, enabled);
        }

        /// <summary>
        /// The event arguments are not read; every call reports Close.
        /// </summary>
        protected void CityOpenCallback(Data.GameEventArgs e)
        {
            if (callback != null)
                callback(new UIResult(UIResult.CMD.Close, null));
        }
    }
}
