/*
 * Runs the planet map scene: a BigStage of map sections with one sprite per city, plus touch
 * selection, drag and fling scrolling, and on-screen labels. When the stage reports a loaded grid,
 * OnLoadGrid creates an empty city table and queues the section. Logic sends one Map_StarInfo
 * request at a time, and the reply handler passes the base64 payload to a background thread. That
 * thread parses CityData into a locked list, which Logic merges on the main thread before
 * rebuilding each map's sprites whenever the timer fires. Init must run before Logic or OnGUI, and
 * Release stops the thread and removes the event handlers.
 */
namespace Scene.Planet
{
    using Core;
    using Data;
    using Data.Classes;
    using MyGUI;
    using MyGUI.Share;
    using SystemUI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using UnityEngine;
    using Touch = global::Touch;

    public class PlanetScene : IScene
    {
        public BigStage stage;
        /// <summary>
        /// Keyed by section id (grid id plus 10000), then by CityID. Tables start empty in
        /// OnLoadGrid and are filled by the merge in Logic.
        /// </summary>
        public Dictionary<int, Dictionary<int, CityData>> cityDatas;
        /// <summary>
        /// Camera movement applied each frame, then damped by 0.85.
        /// </summary>
        private Vector2 dragSpeed = new Vector2();
        private CityInfo cityInfo;
        public PlanetCitySprt selectedCity;
        public CityData selectedCityData;
        private bool doDrag;
        private float doDragStartTime;
        private Vector2 doDragStartPos;
        /// <summary>
        /// Position in the sorted own-city list used by the base button; -1 makes the first press
        /// go to index 0.
        /// </summary>
        private int lastCityIndex = -1;
        private PlanetMiniMap miniMap;
        private TopBarUI topBar;
        private Core.Timer timer;
        /// <summary>
        /// Section ids waiting for a Map_StarInfo request, sent one per Logic call while no request
        /// is outstanding.
        /// </summary>
        private Queue<int> loadingQueue;
        private Thread loadThread;
        private AutoResetEvent done;
        private bool exit;
        /// <summary>
        /// Base64 payloads handed from the reply handler to the load thread, guarded by locking the
        /// queue itself.
        /// </summary>
        private Queue<string> loadedDatas;
        /// <summary>
        /// Parsed cities handed from the load thread to Logic, guarded by locking the list.
        /// </summary>
        private List<CityData> loaded;
        /// <summary>
        /// True from sending Map_StarInfo until its reply arrives, whatever the reply code.
        /// </summary>
        private bool loading;
        protected GUIStyle textStyleM;
        private GUIStyle baseBtnStyle;
        private Rect baseRect;

        /// <summary>
        /// Static so that the camera centre outlives the scene instance; Vector2.zero means no
        /// saved position, and Game_OnRestStaticValue restores that.
        /// </summary>
        private static Vector2 lastPos;
        static PlanetScene()
        {
            lastPos = Vector2.zero;
            Game.OnRestStaticValue += new GlobalEventHandler(Game_OnRestStaticValue);
            return;
        }

        private static void Game_OnRestStaticValue()
        {
            lastPos = Vector2.zero;
            return;
        }

        /// <summary>
        /// Called once directly from Init for the current GameData, and again through
        /// OnGameDataCreate whenever a new GameData is created.
        /// </summary>
        private void GameData_onGameDataCreate()
        {
            GameData.gameData.OnCityChanged += new GameEventHandler(gameData_OnCityChanged);
            return;
        }

        /// <summary>
        /// Asks for fresh city info; OnLoadCityDataSendCmdReturn merges the reply into the stored
        /// CityData.
        /// </summary>
        private void gameData_OnCityChanged(GameEventArgs args)
        {
            GameData.gameData.SendCmd(GameCmd.Map_CityInfo, false, new object[] { args.extraData });
            return;
        }

        public void Init(object args)
        {
            List<CityData> datas;
            bool pos = false;
            GameData.OnGameDataCreate += new GlobalEventHandler(this.GameData_onGameDataCreate);
            this.GameData_onGameDataCreate();
            this.textStyleM = new GUIStyle(GUIStyles.textFieldWhite);
            this.textStyleM.alignment = TextAnchor.MiddleCenter;
            this.textStyleM.clipping = TextClipping.Overflow;
            this.baseBtnStyle = new GUIStyle();
            this.baseBtnStyle.normal.background = Resources.Load("gui/button/base", typeof(Texture2D)) as Texture2D;
            this.baseBtnStyle.active.background = Resources.Load("gui/button/base_down", typeof(Texture2D)) as Texture2D;
            this.baseBtnStyle.overflow = new RectOffset(4, 3, 4, 2);
            // A 36x36 button placed 2 pixels above the bottom edge of the screen.
            this.baseRect = new Rect(116f, Game.screenHeight - 36 - 2, 36f, 36f);
            GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.OnLoadPlanetDataSendCmdReturn);
            GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.OnLoadCityDataSendCmdReturn);
            this.stage = new BigStage(new BigStage.GridLRCallback(this.OnLoadGrid), new BigStage.GridLRCallback(this.OnReleaseGrid));
            this.stage.LoadStage("planet", "planet1", 3, 3);
            this.cityDatas = new Dictionary<int, Dictionary<int, CityData>>();
            this.miniMap = new PlanetMiniMap();
            this.topBar = new TopBarUI();
            // Own cities on planet 1, sorted by CityID so lastCityIndex points into a stable
            // order.
            datas = Enumerable.ToList<CityData>(Enumerable.Where<CityData>(GameData.gameData.userData.Citys.Values, i => (i.PlanetID == 1)));
            datas.Sort((x, y) => (x.CityID - y.CityID));
            // Camera start order: the requested city among own cities, then among lost cities,
            // then the saved lastPos, then a random point if there are no own cities, otherwise
            // the first own city.
            if (args != null)
            {
                int cityID = (int)args;
                CityData city = datas.Find(i => (i.CityID == cityID));
                if (city != null)
                {
                    this.lastCityIndex = datas.IndexOf(city);
                    Vector2 posOfWorld = city.PosOfWorld;
                    this.stage.camera.SetPosCenter(posOfWorld.x, posOfWorld.y);
                    pos = true;
                }
                else
                {
                    // A lost city is not in datas, so the cycle index starts over.
                    this.lastCityIndex = -1;
                    city = Enumerable.FirstOrDefault<CityData>(GameData.gameData.userData.LostCitys.Values, i => ((i.PlanetID == 1) && (i.CityID == cityID)));
                    if (city != null)
                    {
                        Vector2 vector = city.PosOfWorld;
                        this.stage.camera.SetPosCenter(vector.x, vector.y);
                        pos = true;
                    }
                }
            }
            if (!pos)
            {
                if (lastPos != Vector2.zero)
                {
                    this.stage.camera.SetPosCenter(lastPos.x, lastPos.y);
                }
                else if (datas.Count <= 0)
                {
                    this.stage.camera.SetPosCenter(UnityEngine.Random.Range(0, this.stage.worldWidth), UnityEngine.Random.Range(0, this.stage.worldHeight));
                }
                else
                {
                    Vector2 firstCityPos = datas[0].PosOfWorld;
                    this.stage.camera.SetPosCenter(firstCityPos.x, firstCityPos.y);
                }
            }
            this.timer = new Core.Timer(500, 1);
            this.timer.Start();
            this.loadingQueue = new Queue<int>();
            this.done = new AutoResetEvent(false);
            this.loadedDatas = new Queue<string>();
            this.loaded = new List<CityData>();
            // Each payload goes base64, then UTF-8 text, then XML, then row, Citys and City nodes.
            // The loadedDatas lock stays held during parsing, so the reply handler waits to
            // enqueue until it is done.
            this.loadThread = new Thread(new ParameterizedThreadStart(state =>
            {
                while (!this.exit)
                {
                    string list = null;
                    lock (this.loadedDatas)
                    {
                        if (this.loadedDatas.Count > 0)
                        {
                            list = this.loadedDatas.Dequeue();
                            XElement element = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(list)));
                            element = element.ElementOrDefault("row");
                            element = element.ElementOrDefault("Citys");
                            CityData[] dataArray = DataUtil.PareseArrayNode<CityData>(element, "City");
                            lock (this.loaded)
                            {
                                this.loaded.AddRange(dataArray);
                            }
                        }
                    }
                    // With nothing dequeued, the thread sleeps until the reply handler or Release
                    // sets done. The AutoResetEvent wakes one wait per Set.
                    if (list == null)
                    {
                        this.done.WaitOne();
                    }
                }
            }));
            this.loadThread.Priority = ThreadPriority.Lowest;
            this.loadThread.Start();
            return;
        }

        public void Release()
        {
            GameData.OnGameDataCreate -= new GlobalEventHandler(this.GameData_onGameDataCreate);
            GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.OnLoadPlanetDataSendCmdReturn);
            GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.OnLoadCityDataSendCmdReturn);
            GameData.gameData.OnCityChanged -= new GameEventHandler(this.gameData_OnCityChanged);
            // Setting exit and then done wakes the thread, so its loop sees exit and ends.
            this.exit = true;
            this.done.Set();
            return;
        }

        public void Logic(bool enabled)
        {
            if (!this.loading && (this.loadingQueue.Count > 0))
            {
                this.loading = true;
                // Only one request is in flight at a time; OnLoadPlanetDataSendCmdReturn clears
                // loading so the next queued id can go.
                GameData.gameData.SendCmd(GameCmd.Map_StarInfo, false, new object[] { this.loadingQueue.Dequeue().ToString() });
            }
            // Assignment replaces the stored CityData object. Cities whose MapID has no table in
            // cityDatas are dropped.
            lock (this.loaded)
            {
                if (this.loaded.Count > 0)
                {
                    foreach (CityData data in this.loaded)
                    {
                        Dictionary<int, CityData> dictionary;
                        if (this.cityDatas.TryGetValue(data.MapID, out dictionary))
                        {
                            dictionary[data.CityID] = data;
                        }
                    }
                    this.loaded.Clear();
                }
            }
            Vector2 position = Touch.position;
            Vector2 touchWorld = this.stage.camera.ScreenToWorld(position);
            // Map input is ignored while the touch is over the city info panel, the system
            // buttons, the top bar or the base button.
            bool mapInputAllowed = enabled && (((this.cityInfo == null) || !this.cityInfo.rect.Contains(position)) && (!SystemBtns.systemBtns.IsOver(position) && (!this.topBar.IsOver(position) && !this.baseRect.Contains(position))));
            bool cityClicked = false;
            bool rebuildDue = this.timer.Logic();
            foreach (KeyValuePair<int, Dictionary<int, CityData>> pair in this.cityDatas)
            {
                // The section key is turned back into stage grid coordinates; bigMaps is indexed
                // as [y][x].
                Vector2 grid = CityData.MapIDToGrid(pair.Key);
                int x = (int)grid.x;
                int y = (int)grid.y;
                Map map = this.stage.bigMaps[y][x];
                if (map != null)
                {
                    if (rebuildDue)
                    {
                        this.timer.Reset();
                        this.timer.Start();
                        HashSet<int> set = new HashSet<int>();
                        int index = map.sprites.Count;
                        // Iterating backwards lets RemoveAt work without shifting sprites that are
                        // still to be visited.
                        while (--index >= 0)
                        {
                            PlanetCitySprt citySprite = map.sprites[index] as PlanetCitySprt;
                            if (citySprite != null)
                            {
                                // Sprites whose city is gone are removed, and the selection is
                                // cleared if it pointed at one of them.
                                if (!pair.Value.ContainsKey(citySprite.cityID))
                                {
                                    if (citySprite == this.selectedCity)
                                    {
                                        this.selectedCity = null;
                                    }
                                    map.sprites.RemoveAt(index);
                                }
                                else
                                {
                                    set.Add(citySprite.cityID);
                                    CityData city = pair.Value[citySprite.cityID];
                                    // When a city's Class no longer matches the sprite's template
                                    // name, the sprite is re-cloned from the matching seed. Its
                                    // current animation is reapplied so a selection highlight
                                    // survives.
                                    if (citySprite.name != ("city" + city.Class.ToString()))
                                    {
                                        string name = citySprite.curAnim.name;
                                        citySprite.CloneForm(this.stage.spriteSeeds["city" + city.Class.ToString()]);
                                        citySprite.ChangeAnim(name);
                                    }
                                }
                            }
                        }
                        // Cities with no sprite yet get one cloned from the seed for their Class.
                        foreach (CityData newCity in pair.Value.Values)
                        {
                            if (!set.Contains(newCity.CityID))
                            {
                                PlanetCitySprt item = new PlanetCitySprt();
                                item.mapID = pair.Key;
                                item.cityID = newCity.CityID;
                                item.CloneForm(this.stage.spriteSeeds["city" + newCity.Class.ToString()]);
                                map.sprites.Add(item);
                            }
                        }
                    }
                    // Sprites are placed at the map origin plus the city offset every frame. Only
                    // the first city hit by a click is selected, because cityClicked blocks the
                    // rest.
                    foreach (PlanetCitySprt current in map.sprites)
                    {
                        CityData city = pair.Value[current.cityID];
                        current.X = map.x + city.X;
                        current.Y = map.y + city.Y;
                        if ((mapInputAllowed && (!cityClicked && Touch.IsClick)) && current.GetCDofWorld(0, 0).Contains(touchWorld))
                        {
                            if (this.cityInfo == null)
                            {
                                // The info panel is created on the first selection and kept until
                                // its OnGUI reports it closed.
                                this.cityInfo = new CityInfo(this);
                            }
                            this.cityInfo.TransToShow();
                            if (this.selectedCity != null)
                            {
                                this.selectedCity.ChangeAnim("normal");
                            }
                            current.ChangeAnim("selected");
                            this.selectedCity = current;
                            // The reply is merged into the stored CityData by
                            // OnLoadCityDataSendCmdReturn.
                            GameData.gameData.SendCmd(GameCmd.Map_CityInfo, false, new object[] { current.cityID });
                            cityClicked = true;
                        }
                    }
                }
            }
            // A click on empty map clears the selection and closes the panel.
            if ((mapInputAllowed && Touch.IsClick) && !cityClicked)
            {
                if (this.selectedCity != null)
                {
                    this.selectedCity.ChangeAnim("normal");
                }
                this.selectedCity = null;
                if (this.cityInfo != null)
                {
                    this.cityInfo.Close();
                }
            }
            // Looked up again every frame, because merges replace CityData objects rather than
            // update them.
            if (this.selectedCity != null)
            {
                Dictionary<int, CityData> mapCities;
                CityData city;
                if (this.cityDatas.TryGetValue(this.selectedCity.mapID, out mapCities) && mapCities.TryGetValue(this.selectedCity.cityID, out city))
                {
                    this.selectedCityData = city;
                }
            }
            else
            {
                this.selectedCityData = null;
            }
            // A new press records where and when it started, and stops any fling.
            if (Touch.IsDown && mapInputAllowed)
            {
                this.doDrag = true;
                this.doDragStartTime = Time.time;
                this.doDragStartPos = position;
                this.dragSpeed = new Vector2(0f, 0f);
            }
            // On release within 0.5 s of a moving drag, the speed becomes the total move scaled to
            // one fixed step. Example: a 100 px move left in 0.25 s with fixedDeltaTime 0.02 gives
            // 100 * 0.08 = 8 per frame. The sign moves the camera against the finger.
            if (!Touch.IsDownOrHold && this.doDrag)
            {
                if ((this.dragSpeed != Vector2.zero) && ((Time.time - this.doDragStartTime) < 0.5f))
                {
                    float flingScale = Time.fixedDeltaTime / (Time.time - this.doDragStartTime);
                    this.dragSpeed.x = (this.doDragStartPos.x - position.x) * flingScale;
                    this.dragSpeed.y = (this.doDragStartPos.y - position.y) * flingScale;
                }
                else
                {
                    this.dragSpeed = new Vector2(0f, 0f);
                }
                this.doDrag = false;
            }
            if (this.doDrag && Touch.IsDrag)
            {
                // While dragging, the camera follows the negated drag delta directly.
                this.dragSpeed = new Vector2(-Touch.DragDelta.x, -Touch.DragDelta.y);
            }
            if ((this.dragSpeed.x != 0f) || (this.dragSpeed.y != 0f))
            {
                // Each frame the speed decays by 0.85, so 8 becomes 6.8 and then 5.78. The new
                // centre is saved to lastPos.
                this.stage.camera.MovePos(this.dragSpeed.x, this.dragSpeed.y);
                lastPos = this.stage.camera.Center;
                this.dragSpeed.x *= 0.85f;
                this.dragSpeed.y *= 0.85f;
            }
            ShareManager.instance.Logic(true);
            return;
        }

        public void Render()
        {
            this.stage.Render();
            return;
        }

        /// <summary>
        /// On success, parses the reply into the first stored CityData with the same CityID,
        /// searching all sections.
        /// </summary>
        private void OnLoadCityDataSendCmdReturn(GameEventArgs e)
        {
            if ((e.cmd == GameCmd.Map_CityInfo) && (e.code == "0"))
            {
                XElement element = e.data.ElementOrDefault("City");
                int cityID = element.ElementOrDefault("CityID").Int32Value();
                foreach (Dictionary<int, CityData> dictionary in this.cityDatas.Values)
                {
                    CityData data = Enumerable.FirstOrDefault<CityData>(Enumerable.Where<CityData>(dictionary.Values, c => (c.CityID == cityID)));
                    if (data != null)
                    {
                        data.Parse(element);
                        break;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Sections already in cityDatas are neither recreated nor queued again.
        /// </summary>
        private void OnLoadGrid(int id)
        {
            Debug.Log("OnLoadGrid:" + id);
            // Grid ids are offset by 10000 to form section ids. MapIDToGrid in Logic
            // converts them back.
            id += 10000;
            if (!this.cityDatas.ContainsKey(id))
            {
                this.cityDatas.Add(id, new Dictionary<int, CityData>(100));
                this.loadingQueue.Enqueue(id);
            }
            return;
        }

        /// <summary>
        /// loading is cleared even on failure, so the next section can be requested; a failed
        /// section is not queued again.
        /// </summary>
        private void OnLoadPlanetDataSendCmdReturn(GameEventArgs e)
        {
            if (e.cmd == GameCmd.Map_StarInfo)
            {
                if (e.code == "0")
                {
                    lock (this.loadedDatas)
                    {
                        this.loadedDatas.Enqueue(e.data.ElementOrDefault("Map").StringValue());
                    }
                    this.done.Set();
                }
                this.loading = false;
            }
            return;
        }

        /// <summary>
        /// Tables in cityDatas are kept after a grid is released, so a reloaded grid reuses them
        /// without another request.
        /// </summary>
        private void OnReleaseGrid(int id)
        {
            return;
        }

        /// <summary>
        /// Draws name labels for the city sprites that Map.Render last marked as in camera, then
        /// the minimap, top bar, system buttons, base button and info panel.
        /// </summary>
        public void OnGUI(bool enabled)
        {
            Vector3 vector;
            Rect rect;
            List<CityData> list;
            CityData data2;
            Vector2 vector2;
            if (this.stage != null)
            {
                foreach (Map[] mapArray in this.stage.bigMaps)
                {
                    if (mapArray != null)
                    {
                        foreach (Map map in mapArray)
                        {
                            if (map != null)
                            {
                                foreach (PlanetCitySprt current in map.spritesInCamera)
                                {
                                    Dictionary<int, CityData> dictionary = this.cityDatas[current.mapID];
                                    // Only cities with RoleID above 0 get a label; the guild name
                                    // and a transfer countdown are added as extra lines.
                                    if (dictionary.TryGetValue(current.cityID, out data2) && (data2.RoleID > 0))
                                    {
                                        string str = data2.CityName + " (" + data2.RoleName + ")";
                                        if (!string.IsNullOrEmpty(data2.GuildName))
                                        {
                                            str = str + "\n" + data2.GuildName;
                                        }
                                        // The countdown shows only while TransEndTime is still
                                        // ahead of server time and no TransCityScene is open.
                                        if (((data2.OldRoleID > 0) && (data2.TransEndTime > GameData.gameData.ServerTime)) && (TransCityScene.transCityScene == null))
                                        {
                                            str = str + "\n" + TimeUtil.getTimeRemainingStr(data2.TransEndTime) + " (" + data2.OldRoleName + ")";
                                        }
                                        // The camera transform turns the world position into
                                        // screen space. The label is 200 wide, centred on the
                                        // sprite and 55 above it.
                                        vector = this.stage.camera.Trans.MultiplyPoint3x4(current.pos);
                                        rect = new Rect(vector.x - 100f, vector.y - 55f, 200f, 12f);
                                        // A black copy offset by 1,1 under the white text acts as
                                        // a shadow.
                                        GUI.color = Color.black;
                                        GUI2X.Label(RectExtension.Offset(rect, new Vector2(1f, 1f)), str, this.textStyleM);
                                        GUI.color = Color.white;
                                        GUI2X.Label(rect, str, this.textStyleM);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            this.miniMap.OnGUI(new Rect(Game.screenWidth - 100, 28, 100f, 100f), 1, this.stage);
            // The top bar and system buttons receive the info panel's rect, or an empty rect when
            // there is no panel.
            this.topBar.OnGUI(enabled, (this.cityInfo == null) ? new Rect() : this.cityInfo.rect);
            SystemBtns.systemBtns.OnGUI(enabled, (this.cityInfo == null) ? new Rect() : this.cityInfo.rect, new SystemBtns.Callback(this.OnSysExit));
            GUI.enabled = enabled;
            if (GUI2X.Button(this.baseRect, string.Empty, this.baseBtnStyle))
            {
                // Keeps own cities whose MapID, taken modulo 100000 and divided by 10000, equals
                // 1; for example 10005 gives 1.
                list = Enumerable.ToList<CityData>(Enumerable.Where<CityData>(GameData.gameData.userData.Citys.Values, i => ((i.MapID % 100000) / 10000) == 1));
                if (list.Count > 0)
                {
                    list.Sort((x, y) => (x.CityID - y.CityID));
                    this.lastCityIndex++;
                    // Wraps around: with 3 cities and index 2, a press goes to 3 and then back to
                    // 0.
                    if (this.lastCityIndex >= list.Count)
                    {
                        this.lastCityIndex = 0;
                    }
                    data2 = list[this.lastCityIndex];
                    // Stops any fling so the jump to the city is not carried past it.
                    this.dragSpeed = Vector2.zero;
                    vector2 = data2.PosOfWorld;
                    this.stage.camera.SetPosCenter(vector2.x, vector2.y);
                    lastPos = this.stage.camera.Center;
                }
            }
            GUI.enabled = true;
            if (this.cityInfo != null)
            {
                GUI.enabled = true;
                // A true result from the panel's OnGUI drops the panel so the next selection
                // creates a new one.
                if (this.cityInfo.OnGUI(enabled))
                {
                    this.cityInfo = null;
                }
            }
            GUI.enabled = true;
            return;
        }

        private void OnSysExit()
        {
            Game.game.ChangeScene(new Scene.Space.SpaceScene(), null);
            return;
        }

        public string SceneName
        {
            get
            {
                return "Planet";
            }
        }

    }
}
