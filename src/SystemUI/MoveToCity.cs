/*
 * Shows the current city's name as a button at the bottom centre of the screen. Clicking it opens
 * a city selector, which switches to the city scene for an owned city or to the planet scene for a
 * lost one.
 */
using Data;
using Scene.City;
using Scene.Planet;
using UnityEngine;

namespace SystemUI {
    public class MoveToCity {
        public Rect rect;

        private GUIStyle style;

        public MoveToCity() {
            rect = new Rect((Game.screenWidth - 120) / 2, Game.screenHeight - 26, 120, 26);

            style = new GUIStyle(GUIStyles.button);
            style.normal.background = Resources.Load("gui/button/cityTitle", typeof(Texture2D)) as Texture2D;
            style.active.background = Resources.Load("gui/button/cityTitle_down", typeof(Texture2D)) as Texture2D;
            style.overflow = new RectOffset(5, 5, 6, 0);
            style.border = new RectOffset(14, 14, 14, 0);
            style.padding = new RectOffset(0, 0, 4, 0);
        }

        public void OnGUI(bool enabled) {
            // The button is disabled when the caller says so, or when the city scene is open and
            // the user has only one city in total, owned plus lost, so there is nothing to switch
            // to.
            GUI.enabled = enabled && (!(Game.game.scene is CityScene) || (GameData.gameData.userData.Citys.Count + GameData.gameData.userData.LostCitys.Count > 1));

            if (MyGUI.SoundButton.OnGUI(rect, GameData.gameData.userData.CurCity.CityName, style)) {
                Game.game.popupManager.AddPopup(new MyGUI.CitySelectorUI(default(Rect), null, true, cityID => {
                    if (GameData.gameData.userData.Citys.ContainsKey(cityID)) {
                        // Picking an owned city that is already open in the city scene causes no
                        // scene change.
                        if (!(Game.game.scene is CityScene) || GameData.gameData.userData.curCityID != cityID) {
                            Game.game.ChangeScene(new Scene.City.CityScene(), cityID);
                        }
                    } else if (GameData.gameData.userData.LostCitys.ContainsKey(cityID)) {
                        Game.game.ChangeScene(new Scene.Planet.PlanetScene(), cityID);
                    }
                }));
            }

            // GUI.enabled is global, so it is reset here to keep later controls enabled.
            GUI.enabled = true;
        }
    }
}
