/*
 * Runs a space-map scene where the player picks a destination. Init loads the "space" stage,
 * centres the camera, takes four named sprites from the map and puts a halo over the sprite that
 * matches the player's race. Each frame, Logic spins the halo and reads touch input: holding
 * highlights the sprite under the finger, and a click switches scenes. Render draws the stage, and
 * OnGUI labels the four sprites and draws the top bar and system buttons. Init must run first,
 * because every other method reads fields it sets.
 */
namespace Scene.Space
{
    using Data;
    using MyGUI;
    using MyGUI.Share;
    using SystemUI;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Touch = global::Touch;

    public class SpaceScene : IScene
    {
        /// <summary>
        /// Holds the loaded map, camera and sprite seeds that every method of the scene reads.
        /// </summary>
        private Stage stage;
        /// <summary>
        /// class1, class2, class3 and planet1 are set only when the map holds a sprite with exactly
        /// that name; otherwise they stay null.
        /// </summary>
        private Sprite2D class1;
        private Sprite2D class2;
        private Sprite2D class3;
        private Sprite2D planet1;
        private Sprite2D halo;
        /// <summary>
        /// The one sprite now playing "selected", or null; the previous one is reset to "normal"
        /// before a new one is stored, so at most one sprite is highlighted.
        /// </summary>
        private Sprite2D selectedPlanet;
        private GUIStyle planetNameStyle;
        private TopBarUI topBar;
        public void Init(object args)
        {
            this.planetNameStyle = new GUIStyle();
            this.planetNameStyle.normal.textColor = Color.white;
            this.planetNameStyle.font = GUIStyles.midFont;
            this.planetNameStyle.alignment = TextAnchor.LowerCenter;
            this.topBar = new TopBarUI();
            this.stage = new Stage();
            this.stage.LoadStage("space", "space");
            // Centres the view on the middle of the world; for example, a 2048 by 1024 world puts
            // the centre at (1024, 512).
            this.stage.camera.SetPosCenter(this.stage.worldWidth / 2, this.stage.worldHeight / 2);
            // Sprites with names other than the four are skipped, and if two sprites share a name
            // the later one wins.
            using (List<Sprite2D>.Enumerator enumerator = this.stage.map.sprites.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Sprite2D current = enumerator.Current;
                    string name = current.name;
                    if (name != null)
                    {
                        switch (name)
                        {
                            case "class1":
                            {
                                this.class1 = current;
                                continue;
                            }
                            case "class2":
                            {
                                this.class2 = current;
                                continue;
                            }
                            case "class3":
                            {
                                this.class3 = current;
                                continue;
                            }
                            case "planet1":
                            {
                                this.planet1 = current;
                                continue;
                            }
                        }
                    }
                }
            }
            // The halo is inserted only after the scan, so the loop above never sees it.
            this.halo = this.stage.spriteSeeds["halo"];
            // The frame index is Race minus one, so race 1 shows frame 0 and race 3 shows frame 2.
            this.halo.curFrame = GameData.gameData.userData.Race - 1;
            // Inserting at index 0 rather than appending places the halo before every other map
            // sprite in the list.
            this.stage.map.sprites.Insert(0, this.halo);
            // A Race outside 1 to 3 leaves the halo at its seed position.
            switch (GameData.gameData.userData.Race)
            {
                case 1:
                {
                    this.halo.pos = this.class1.pos;
                    break;
                }
                case 2:
                {
                    this.halo.pos = this.class2.pos;
                    break;
                }
                case 3:
                {
                    this.halo.pos = this.class3.pos;
                    break;
                }
            }
            return;
        }

        public void Logic(bool enabled)
        {
            // Adds the seconds elapsed since the last frame, so the spin rate does not depend on
            // frame rate; this also runs when enabled is false.
            this.halo.rotation += Time.deltaTime;
            if (enabled)
            {
                // A hold only moves the highlight; a scene change happens only in the click branch
                // below.
                if (Touch.IsDownOrHold)
                {
                    Vector2 position = Touch.position;
                    Vector2 touchWorld = this.stage.camera.ScreenToWorld(position);
                    // Hits are tested in the order planet1, class1, class2, class3, so where their
                    // rectangles overlap, the earlier sprite wins.
                    if (this.planet1.GetCDofWorld(0, 0).Contains(touchWorld))
                    {
                        if (this.selectedPlanet != null)
                        {
                            this.selectedPlanet.ChangeAnim("normal");
                        }
                        this.selectedPlanet = this.planet1;
                        this.planet1.ChangeAnim("selected");
                    }
                    else if (this.class1.GetCDofWorld(0, 0).Contains(touchWorld))
                    {
                        if (this.selectedPlanet != null)
                        {
                            this.selectedPlanet.ChangeAnim("normal");
                        }
                        this.selectedPlanet = this.class1;
                        this.class1.ChangeAnim("selected");
                    }
                    else if (this.class2.GetCDofWorld(0, 0).Contains(touchWorld))
                    {
                        if (this.selectedPlanet != null)
                        {
                            this.selectedPlanet.ChangeAnim("normal");
                        }
                        this.selectedPlanet = this.class2;
                        this.class2.ChangeAnim("selected");
                    }
                    else if (this.class3.GetCDofWorld(0, 0).Contains(touchWorld))
                    {
                        if (this.selectedPlanet != null)
                        {
                            this.selectedPlanet.ChangeAnim("normal");
                        }
                        this.selectedPlanet = this.class3;
                        this.class3.ChangeAnim("selected");
                    }
                    else if (this.selectedPlanet != null)
                    {
                        // A touch on empty space clears the highlight.
                        this.selectedPlanet.ChangeAnim("normal");
                        this.selectedPlanet = null;
                    }
                }
                else if (Touch.IsClick)
                {
                    Vector2 position = Touch.position;
                    Vector2 touchWorld = this.stage.camera.ScreenToWorld(position);
                    if (this.planet1.GetCDofWorld(0, 0).Contains(touchWorld))
                    {
                        // planet1 opens the planet scene whatever the player's race.
                        Game.game.ChangeScene(new Scene.Planet.PlanetScene(), null);
                    }
                    else if (this.class1.GetCDofWorld(0, 0).Contains(touchWorld))
                    {
                        // A class sprite opens the city scene with the player's MainCityID only
                        // when its number equals Race; a click on another race's sprite does
                        // nothing.
                        if (GameData.gameData.userData.Race == 1)
                        {
                            Game.game.ChangeScene(new Scene.City.CityScene(), GameData.gameData.userData.MainCityID);
                        }
                    }
                    else if (this.class2.GetCDofWorld(0, 0).Contains(touchWorld))
                    {
                        if (GameData.gameData.userData.Race == 2)
                        {
                            Game.game.ChangeScene(new Scene.City.CityScene(), GameData.gameData.userData.MainCityID);
                        }
                    }
                    else if (this.class3.GetCDofWorld(0, 0).Contains(touchWorld) && (GameData.gameData.userData.Race == 3))
                    {
                        Game.game.ChangeScene(new Scene.City.CityScene(), GameData.gameData.userData.MainCityID);
                    }
                }
            }
            // Share logic runs every frame, even when input is disabled.
            ShareManager.instance.Logic(true);
            return;
        }

        public void Render()
        {
            this.stage.Render();
            return;
        }

        public void OnGUI(bool enabled)
        {
            // Subtracting the camera position turns world rectangles into screen rectangles; for
            // example, with the camera at (100, 50), a rectangle at (300, 200) is drawn at (200,
            // 150).
            Vector2 positionOffset = new Vector2(-this.stage.camera.x, -this.stage.camera.y);
            // Labels use GetCDofWorld(1, 0), a different call from the (0, 0) one used for touch
            // tests, and lower-centre alignment places each name at the bottom of that rectangle.
            GUI2X.Label(RectExtension.Offset(this.class1.GetCDofWorld(1, 0), positionOffset), DataUtil.ClassToName(1), this.planetNameStyle);
            GUI2X.Label(RectExtension.Offset(this.class2.GetCDofWorld(1, 0), positionOffset), DataUtil.ClassToName(2), this.planetNameStyle);
            GUI2X.Label(RectExtension.Offset(this.class3.GetCDofWorld(1, 0), positionOffset), DataUtil.ClassToName(3), this.planetNameStyle);
            GUI2X.Label(RectExtension.Offset(this.planet1.GetCDofWorld(1, 0), positionOffset), "X", this.planetNameStyle);
            this.topBar.OnGUI(enabled, new Rect());
            SystemBtns.systemBtns.OnGUI(enabled, new Rect(), null);
            return;
        }

        /// <summary>
        /// Releases nothing; the fields keep their references after the scene is left.
        /// </summary>
        public void Release()
        {
            return;
        }

        public string SceneName
        {
            get
            {
                return "Space";
            }
        }

    }
}
