/*
 * Runs the city view. It loads a stage for the current city, places building, ruin-lock and marker
 * sprites on the map's base tiles, and turns touch input into selections, sidebars or
 * resource-collect requests. Init subscribes to events and calls Refresh(true). After that, Logic
 * runs every frame: it calls Refresh(false) when its timer fires, sends queued collect commands
 * one at a time, turns a pending selection (nextSpr) into a state change, and runs the init step
 * for each new state. OnGUI draws level badges and sidebars; when a sidebar reports it is done,
 * the state returns to Normal. Server replies to collect commands come back through
 * On_My_CityCollectRes and are matched to their building by serial number.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using System.Xml.Linq;

using LitJson;
using System;


using Data;
using Data.Classes;

using MyGUI;
using MyGUI.Share;

namespace Scene.City
{
    /// <summary>
    /// Implements IScene with no base class, so its coroutine has to be started on Game.game (see
    /// CheckHotSale).
    /// </summary>
    public class CityScene : IScene
    {
        /// <summary>
        /// curState holds the active mode and nextState holds a requested one. None in nextState
        /// means nothing is pending, and Logic's transition loop runs until it sees None.
        /// </summary>
        enum State
        {
            None,
            Normal,
            Build,
            Building,
            Unlock
        }

        #region 静态成员
        /// <summary>
        /// Set after each hot-sale fetch finishes. It is static, so it survives re-creating the
        /// scene. Once set, the popup shows again only if the server key changes;
        /// Game_OnRestStaticValue clears it.
        /// </summary>
        static bool hotSalePopEnd = false;
        /// <summary>
        /// True while a _GetHotSale coroutine is running, so CheckHotSale never starts a second one
        /// at the same time.
        /// </summary>
        static bool loadHotSale = false;

        /// <summary>
        /// Runs once per type load, so the reset handler is registered only once however many
        /// CityScene instances are created.
        /// </summary>
        static CityScene()
        {
            Game.OnRestStaticValue += new GlobalEventHandler(Game_OnRestStaticValue);
        }
        #endregion

        /// <summary>
        /// 城市场景
        /// </summary>
        Stage stage = null;

        State curState;
        State _nextState;
        State nextState { get { return _nextState; } set { _nextState = value; } }

        /// <summary>
        /// Created in Init with a period argument of 3000. Each time it fires, Logic calls
        /// Refresh(false) to rebuild the sprites from the latest city data.
        /// </summary>
        Core.Timer timer = null; //间隙刷新数据

        /// <summary>
        /// Set from Init's argument or the main city. Refresh sets it to -1 when the ID is not
        /// found in userData.Citys.
        /// </summary>
        int cityID = 0;
        /// <summary>
        /// Keyed by building ID and rebuilt on every Refresh. Sprites from the previous pass are
        /// reused by ID, so only new buildings get new BuildingSpr objects.
        /// </summary>
        Dictionary<int, BuildingSpr> builderSprDic = null;
        /// <summary>
        /// Both tile dictionaries are keyed by a tile's extra value, X*1000+Y, and are filled only
        /// when the stage is reloaded; e.g. the tile for X=5, Y=3 has key 5003.
        /// </summary>
        Dictionary<int, Vector2> basePosDic = null;
        Dictionary<int, Sprite2D> baseSprDic = null;
        /// <summary>
        /// The marker dictionaries below are keyed by building ID. Each Refresh recreates them and
        /// carries over matching sprites from the previous ones.
        /// </summary>
        Dictionary<int, Sprite2D> upingSprDic = null;
        Dictionary<int, Sprite2D> techSprDic = null;
        Dictionary<int, Sprite2D> soldierSprDic = null;
        Dictionary<int, Sprite2D> resSprDic10001 = null;
        Dictionary<int, Sprite2D> resSprDic10002 = null;
        /// <summary>
        /// Keyed by ruin ID and holds the LockSpr shown for each locked ruin.
        /// </summary>
        Dictionary<int, Sprite2D> lockSprDic = null;
        /// <summary>
        /// Pending selection, set by taps and callbacks. Logic compares it with selectSpr and only
        /// then changes the state and opens sidebars.
        /// </summary>
        Sprite2D nextSpr = null;
        Sprite2D _selectSpr = null;
        /// <summary>
        /// Assigning a different sprite resets the old one's animation to "normal" and moves the
        /// halo under the new one. Assigning the same sprite does nothing. Example: a BuildingSpr
        /// with BuildRes 72001 at X=300 gets a halo at scale 2 and X=310.
        /// </summary>
        Sprite2D selectSpr
        {
            get
            {
                return _selectSpr;
            }
            set
            {
                if (value != _selectSpr)
                {
                    if (_selectSpr != null)
                        _selectSpr.ChangeAnim("normal");

                    // The halo is hidden first, so assigning null leaves it hidden.
                    haloSpr.visible = false;

                    if (value != null)
                    {
                        haloSpr.visible = true;
                        if (value is BuildingSpr)
                        {
                            switch (((BuildingSpr)value).data.BuildRes)
                            {
                                // BuildRes 71001, 72001 and 73001 get a doubled halo shifted 10 to
                                // the right, matching the +10 marker offset in setSprXY.
                                case 71001:
                                    haloSpr.scale = new Vector2(2, 2);
                                    haloSpr.X = value.X + 10;
                                    haloSpr.Y = value.Y;
                                    break;
                                case 72001:
                                    haloSpr.scale = new Vector2(2, 2);
                                    haloSpr.X = value.X + 10;
                                    haloSpr.Y = value.Y;
                                    break;
                                case 73001:
                                    haloSpr.scale = new Vector2(2, 2);
                                    haloSpr.X = value.X + 10;
                                    haloSpr.Y = value.Y;
                                    break;
                                default:
                                    haloSpr.scale = Vector2.one;
                                    haloSpr.X = value.X;
                                    haloSpr.Y = value.Y;
                                    break;

                            }

                        }
                        else
                        {
                            // Lock sprites and base tiles get the unscaled halo exactly at their
                            // position.
                            haloSpr.scale = Vector2.one;
                            haloSpr.X = value.X;
                            haloSpr.Y = value.Y;
                        }
                    }
                    // Stored only after the halo is placed. Because of the inequality check, a
                    // repeated assignment never resets the animation.
                    _selectSpr = value;
                }
            }
        }

        /// <summary>
        /// Each sidebar reference is null until one is created in Logic. OnGUI sets it back to null
        /// once that sidebar's OnGUI returns true.
        /// </summary>
        MyGUI.BuildSidebar buildSidebar = null;
        MyGUI.BuildingSidebar buildingSidebar = null;
        MyGUI.UnlockSidebar unlockSidebar = null;
        MyGUI.TopBarUI topBar = null;
        public string SceneName
        {
            get { return "City"; }
        }


        /// <summary>
        /// Cloned from the "s_selected" seed each time the stage is reloaded and inserted at the
        /// front of the map's sprite list.
        /// </summary>
        Sprite2D haloSpr = null;



        GUIStyle tileTextStyle = null;

        Data.Classes.CityData cityData = null;

        /// <summary>
        /// Maps the serial number returned by SendCmd to the building ID for collect requests still
        /// waiting for a reply. The queue holds building IDs that have not been sent yet.
        /// </summary>
        Dictionary<string, int> collectResSerialnoDic = null;
        Queue<int> collectResSendQueue = null;

        static float defaultScale = 0.6f;
        /// <summary>
        /// On Android the scale is 1 unless the screen height is exactly 768; in that case, and on
        /// every other platform, it is 0.6. It is public and static, so a pinch zoom carries over
        /// into later city scenes.
        /// </summary>
        public static float scale = Application.platform == RuntimePlatform.Android ? Screen.height == 768 ? defaultScale : 1 : defaultScale;
        /// <summary>
        /// Remembers the role that last set scale, so the zoom is reset only when a different role
        /// enters a city.
        /// </summary>
        static int preRoleID = 0;

        /// <summary>
        /// args must be null, meaning the main city, or a boxed int city ID; any other type throws
        /// InvalidCastException at the cast. Events are subscribed before Refresh, and the timers
        /// start last.
        /// </summary>
        public void Init(object args)
        {
            // Paired with the removals in Release. Removal with a new delegate works because
            // delegates compare equal by target and method.
            Data.GameData.gameData.OnSendCmdReturn += new GameEventHandler(On_My_CityCollectRes);
            MyGUI.ChatUI.OnChatShow += new MyGUI.ChatUI.Callback(ChatUI_OnChatShow);
            MyGUI.ChatUI.OnChatHide += new MyGUI.ChatUI.Callback(ChatUI_OnChatHide);

            // Badge background for building levels. OnGUI draws it only if loading returned a
            // non-null texture.
            lvPanel = Resources.Load("gui/xp", typeof(Texture)) as Texture;

            tileTextStyle = new GUIStyle();
            tileTextStyle.normal.textColor = Color.white;
            tileTextStyle.font = GUIStyles.smallFont;
            tileTextStyle.alignment = TextAnchor.UpperLeft;
            tileTextStyle.wordWrap = false;

            // Centered, overflowing style used for the level numbers drawn over lvPanel.
            textStyleM = new GUIStyle(GUIStyles.textFieldWhite);
            textStyleM.alignment = TextAnchor.MiddleCenter;
            textStyleM.clipping = TextClipping.Overflow;


            timer = new Core.Timer(3000);
            // Ensures the first Logic call runs Normal_Init, so no sidebar is left open.
            nextState = State.Normal;
            // No collect reply is pending on entry, so Logic does not send from the queue until a
            // reply arrives.
            collectNext = false;


            if (args == null)
                cityID = GameData.gameData.userData.MainCityID;
            else
                cityID = (int)args;

            GameData.gameData.userData.curCityID = cityID;
            // When the role changes, the zoom is recalculated with the same platform rule as the
            // field initializer.
            if (preRoleID != GameData.gameData.userData.RoleID)
            {
                preRoleID = GameData.gameData.userData.RoleID;
                scale = Application.platform == RuntimePlatform.Android ? Screen.height == 768 ? defaultScale : 1 : defaultScale;
            }

            topBar = new MyGUI.TopBarUI();
            SystemUI.SystemBtns.systemBtns.CheckShare(null);

            // Loads the stage. If the city is missing, cityData becomes null and OnGUI draws
            // nothing.
            Refresh(true);

            isChatShow = false;

            // The music restarts only when another clip is playing, so moving between scenes that
            // share the game track does not interrupt it.
            if (Game.bgmSource.clip != Sound.game)
            {
                Game.bgmSource.Stop();
                Game.bgmSource.clip = Sound.game;
                Game.bgmSource.Play();
            }

            timer.Start();
            // Hot-sale timer built with arguments 10000 and 1 and started here; Logic stops it the
            // first time it fires.
            hotSaleTimer = new Core.Timer(10000, 1);
            hotSaleTimer.Start();
        }
        /// <summary>
        /// Starts the fetch only when none is in flight.
        /// </summary>
        void CheckHotSale()
        {
            if (!loadHotSale)
                Game.game.StartCoroutine(_GetHotSale());
        }
        /// <summary>
        /// Fetches event info as JSON, stores the new key, and, if the event is current and not yet
        /// shown under that key, downloads the image and queues a HotSaleUI popup.
        /// </summary>
        IEnumerator _GetHotSale()
        {
            loadHotSale = true;
            DateTime hotSaleETime = new DateTime();
            string hotSaleType = null;
            // Taken before the response overwrites HotSaleKey, so the comparison below can detect
            // a new event.
            var preKey = SaveData.saveData.HotSaleKey;
            var http = new WWW(GameData.gameData.gameServer + "/event/event.ashx?m=arg");
            yield return http;

            // Stays 0 if the request or parsing fails, which blocks the popup branch below.
            int code = 0;
            try
            {
                JsonData json = JsonMapper.ToObject(http.text);
                code = Convert.ToInt32(json["code"].ToString());
                // Only a positive code carries an "arg" object; its key, end time and type are
                // read from it.
                if (code > 0)
                {
                    JsonData arg = json["arg"];
                    SaveData.saveData.HotSaleKey = arg["key"].ToString();
                    // Parsed with the current culture's DateTime rules. A value that does not
                    // parse throws and is logged below.
                    hotSaleETime = DateTime.Parse(arg["EndTime"].ToString());
                    hotSaleType = arg["type"].ToString();
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }


            Debug.LogWarning("pre:" + preKey + "  cur:" + SaveData.saveData.HotSaleKey + "  Time:" + hotSaleETime.ToString() + "  showEnd:" + hotSalePopEnd);
            // All four conditions must hold. Example: the popup already ran for key A; the server
            // now returns key B with an end time after ServerTime, so it shows again. If key A
            // comes back, it is skipped.
            if (code > 0
                && !string.IsNullOrEmpty(SaveData.saveData.HotSaleKey)
                && hotSaleETime > GameData.gameData.ServerTime
                && (!hotSalePopEnd || preKey != SaveData.saveData.HotSaleKey))
            {

                // The second request runs only after the first has finished and its checks have
                // passed.
                var http2 = new WWW(GameData.gameData.gameServer + "/event/event.png");
                yield return http2;

                try
                {
                   // A failure while reading the texture or building the popup is logged, and no
                   // popup appears.
                   Texture2D hotSaleImg = http2.texture;
                   new MyGUI.HotSaleUI(hotSaleImg, hotSaleETime, hotSaleType).AddToPopup();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }

            }
            // Both flags are set on every path, including failures. So after any attempt, a later
            // one shows the popup only when the key changes.
            loadHotSale = false;
            hotSalePopEnd = true;
        }

        /// <summary>
        /// Game-wide reset hook. It lets the hot-sale popup be fetched and shown again.
        /// </summary>
        static void Game_OnRestStaticValue()
        {
            hotSalePopEnd = false;
            loadHotSale = false;
        }

        /// <summary>
        /// While chat is shown, Render and OnGUI skip drawing the city; Logic still runs.
        /// </summary>
        void ChatUI_OnChatHide()
        {
            isChatShow = false;
        }
        void ChatUI_OnChatShow()
        {
            isChatShow = true;
        }

        /// <summary>
        /// Only requests the change; Normal_Init runs at the next Logic call.
        /// </summary>
        public void ToNormal()
        {
            if (curState != State.Normal)
            {
                nextState = State.Normal;
            }
        }
        /// <summary>
        /// An ID not in builderSprDic clears nextSpr. Logic then deselects and returns to Normal.
        /// </summary>
        public void ChangeSelect(int buildingID)
        {
            nextSpr = null;
            if (builderSprDic.ContainsKey(buildingID))
            {
                nextSpr = builderSprDic[buildingID];
            }
        }

        /// <summary>
        /// 刷新城市数据
        /// </summary>
        public bool Refresh(bool changeCity)
        {
            // On failure, TryGetValue sets cityData to null. Logic reacts to the false return by
            // leaving through OnSystemUICallback.
            if (!GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData))
            {
                Debug.LogError("Error CityScene Init cityID = " + cityID);
                cityID = -1;
                return false;
            }
            // The layout file is chosen as "city_" + Class, so a class change forces a full stage
            // reload even on a periodic refresh.
            if (preCityClazz != cityData.Class)
            {
                preCityClazz = cityData.Class;
                changeCity = true;
            }
            if (changeCity)
            {
                // On the first call, both selectSpr and nextSpr are already null, so the setter
                // returns at once and never touches haloSpr, which is still null.
                selectSpr = null;
                nextSpr = null;
                stage = new Stage();
                stage.LoadStage("city", "city_" + cityData.Class);
                // Centers the camera at x 860 and one third of the world height, with the current
                // zoom.
                stage.camera.SetPosCenter(860, stage.worldHeight / 3);
                stage.camera.SetScale(scale);

                // Every dictionary is recreated for a new stage, so no sprite from the old stage
                // carries over by ID.
                baseSprDic = new Dictionary<int, Sprite2D>(32);
                basePosDic = new Dictionary<int, Vector2>(32);
                upingSprDic = new Dictionary<int, Sprite2D>(32);
                techSprDic = new Dictionary<int, Sprite2D>(32);
                soldierSprDic = new Dictionary<int, Sprite2D>(32);
                builderSprDic = new Dictionary<int, BuildingSpr>(32);
                resSprDic10001 = new Dictionary<int, Sprite2D>(32);
                resSprDic10002 = new Dictionary<int, Sprite2D>(32);
                lockSprDic = new Dictionary<int, Sprite2D>(32);
                collectResSerialnoDic = new Dictionary<string, int>();
                collectResSendQueue = new Queue<int>();

                // Map sprites with extra > 0 are the buildable base tiles. A duplicate extra value
                // would make Add throw ArgumentException.
                foreach (Sprite2D spr in stage.maps[0].sprites)
                {
                    if (spr.extra > 0)
                    {
                        basePosDic.Add(spr.extra, new Vector2(spr.X, spr.Y));
                        baseSprDic.Add(spr.extra, spr);
                    }
                }
            }

            #region //创建地图上的sprite点和层
            // A periodic refresh keeps the existing halo, because the loop below keeps
            // "s_selected" in the list.
            if (haloSpr == null || changeCity)
            {
                haloSpr = stage.spriteSeeds["s_selected"].Clone();
                haloSpr.visible = false;
                stage.maps[0].sprites.Insert(0, haloSpr);
            }
            List<Sprite2D> removedSprList = new List<Sprite2D>();
            List<Sprite2D> headbarSprList = new List<Sprite2D>();
            // Keeps base tiles, the halo and "s_num" sprites, and marks everything else for
            // removal. Buildings and markers are added back below from current data.
            foreach (Sprite2D spr in stage.maps[0].sprites)
            {
                spr.mouseEnabled = true;

                switch (spr.name)
                {
                    // Base tiles are made visible again on each pass, so a tile freed by a removed
                    // building reappears. Occupied tiles are hidden again below.
                    case "b_cityBasic1":
                    case "b_cityBasic2":
                    case "b_cityBasic3":
                        spr.visible = true;
                        spr.mouseEnabled = true;
                        break;
                    case "s_selected":
                        break;
                    // Pulled aside and appended last at the end of Refresh, so they stay at the
                    // end of the list.
                    case "s_num":
                        headbarSprList.Add(spr);
                        break;
                    default:
                        removedSprList.Add(spr);
                        break;
                }
            }
            // Removed in a second pass because changing a List during foreach throws
            // InvalidOperationException.
            foreach (Sprite2D spr in removedSprList)
            {
                stage.maps[0].sprites.Remove(spr);
            }

            //记录变化前状态
            var preBuilderSprDic = builderSprDic;
            // The previous dictionaries are kept so existing sprite objects, with their animation
            // state, are reused by ID instead of cloned again.
            var pre10001SprDic = resSprDic10001;
            var pre10002SprDic = resSprDic10002;
            var preUpingSprDic = upingSprDic;
            var preTechSprDic = techSprDic;
            var preSoldierSprDic = soldierSprDic;
            var preLockSprDic = lockSprDic;

            upingSprDic = new Dictionary<int, Sprite2D>(32);
            techSprDic = new Dictionary<int, Sprite2D>(32);
            soldierSprDic = new Dictionary<int, Sprite2D>(32);
            builderSprDic = new Dictionary<int, BuildingSpr>(32);
            resSprDic10001 = new Dictionary<int, Sprite2D>(32);
            resSprDic10002 = new Dictionary<int, Sprite2D>(32);
            lockSprDic = new Dictionary<int, Sprite2D>(32);

            // Collects buildings and lock sprites, which are sorted with Sprite2D's default
            // comparison before being added to the map.
            List<Sprite2D> newSprList = new List<Sprite2D>(32);
            // Buildings whose position has no matching tile are laid out diagonally from (50,50),
            // stepping +40 and +20; the third such building lands at (130,90).
            int fallbackX = 50;
            int fallbackY = 50;
            foreach (Data.Classes.BuildData buildData in cityData.Builds.Values)
            {
                Data.Classes.BuildData item = buildData;
                BuildingSpr buildSpr;
                if (!preBuilderSprDic.TryGetValue(item.ID, out buildSpr))
                {
                    buildSpr = new BuildingSpr(item, stage.spriteSeeds, cityData.Class);
                }
                else
                {
                    // Reused sprites are updated in place with the new data, seeds and city class.
                    buildSpr.Update(item, stage.spriteSeeds, cityData.Class);
                }


                // Same encoding as a tile's extra value: X=4, Y=6 gives 4006.
                int postion = item.X * 1000 + item.Y;
                if (baseSprDic.ContainsKey(postion))
                {
                    Sprite2D baseSpr = baseSprDic[postion];
                    // The occupied tile is hidden and made unclickable, so OnMouseClick hits the
                    // building instead.
                    baseSpr.mouseEnabled = false;
                    baseSpr.visible = false;

                    Vector2 basePos = basePosDic[postion];
                    buildSpr.X = basePos.x;
                    buildSpr.Y = basePos.y;

                    newSprList.Add(buildSpr);
                    builderSprDic.Add(buildSpr.data.ID, buildSpr);
                }
                else
                {
                    buildSpr.X = fallbackX;
                    buildSpr.Y = fallbackY;

                    newSprList.Add(buildSpr);
                    builderSprDic.Add(buildSpr.data.ID, buildSpr);

                    fallbackX += 40;
                    fallbackY += 20;
                }
                // Buildings under construction or waiting to be built get no markers.
                switch (item.Status)
                {
                    case BuildData.BuildStatus.Building:
                    case BuildData.BuildStatus.BuildWait:
                        break;
                    default:
                        Sprite2D upSpr = null;
                        Sprite2D resSpr = null;
                        // Upgrading or upgrade-waiting buildings get an UpSpr, reused by ID if one
                        // existed.
                        if (item.Status == BuildData.BuildStatus.Uping || item.Status == BuildData.BuildStatus.UpWait)
                        {
                            if (!preUpingSprDic.TryGetValue(buildSpr.data.ID, out upSpr))
                            {
                                upSpr = new UpSpr(buildSpr.data.ID, buildSpr.data.Status, stage.spriteSeeds);
                                upingSprDic.Add(buildSpr.data.ID, upSpr);
                            }
                            else
                            {
                                ((UpSpr)upSpr).Update(buildSpr.data.ID, buildSpr.data.Status);
                                upingSprDic.Add(buildSpr.data.ID, upSpr);
                            }


                        }
                        // A soldier marker appears while any soldier job names this building. The
                        // marker is stored in the same resSpr variable as the tech and resource
                        // markers.
                        if (GameData.gameData.userData.SoldierJobs.Values.Any(jobItem => jobItem.BuildID == item.ID))
                        {
                            if (!preSoldierSprDic.TryGetValue(buildSpr.data.ID, out resSpr))
                            {
                                resSpr = stage.spriteSeeds["s_soldier"].Clone();
                            }
                            soldierSprDic.Add(item.ID, resSpr);
                        }
                        if (GameData.gameData.userData.TechJobs.Values.Any(jobItem => jobItem.BuildID == item.ID))
                        {
                            if (!preTechSprDic.TryGetValue(buildSpr.data.ID, out resSpr))
                            {
                                resSpr = stage.spriteSeeds["s_tech"].Clone();
                            }
                            techSprDic.Add(item.ID, resSpr);
                        }
                        if (item.AddResID == 10001)
                        {
                            // A 10001 marker appears when the collect time has passed. It also
                            // appears while CurNewerTask is 91003, 92003 or 93003 and no 10001
                            // collect has been made yet.
                            if (TimeUtil.getTimeRemaining(item.NextCollectTime).TotalMilliseconds <= 0 ||
                                (!collect10001 &&
                                (GameData.gameData.userData.CurNewerTask == 91003
                                || GameData.gameData.userData.CurNewerTask == 92003
                                || GameData.gameData.userData.CurNewerTask == 93003)))
                            {
                                resSpr = null;
                                if (!pre10001SprDic.TryGetValue(buildSpr.data.ID, out resSpr))
                                {
                                    resSpr = stage.spriteSeeds["s_res1"].Clone();
                                }
                                resSprDic10001.Add(buildSpr.data.ID, resSpr);
                            }
                        }
                        else if (item.AddResID == 10002)
                        {
                            // Same rule for 10002, with tasks 91004, 92004 and 93004 and the
                            // collect10002 flag.
                            if (TimeUtil.getTimeRemaining(item.NextCollectTime).TotalMilliseconds <= 0 ||
                                (!collect10002 &&
                                (GameData.gameData.userData.CurNewerTask == 91004
                                || GameData.gameData.userData.CurNewerTask == 92004
                                || GameData.gameData.userData.CurNewerTask == 93004)))
                            {
                                resSpr = null;
                                if (!pre10002SprDic.TryGetValue(buildSpr.data.ID, out resSpr))
                                {
                                    resSpr = stage.spriteSeeds["s_res2"].Clone();
                                }
                                resSprDic10002.Add(buildSpr.data.ID, resSpr);
                            }
                        }

                        // Only the last marker assigned to resSpr is positioned here, together
                        // with any upgrade marker.
                        if (resSpr != null && upSpr != null)
                        {
                            setSprXY(buildSpr, resSpr, upSpr);
                        }
                        else if (resSpr != null)
                        {
                            setSprXY(buildSpr, resSpr);
                        }
                        else if (upSpr != null)
                        {
                            setSprXY(buildSpr, upSpr);
                        }
                        break;
                }
            }
            // Only ruins with Count == 1 get a lock sprite. The ruin ID indexes ruinList, so it
            // must be 1 to 20, and its tile must exist in baseSprDic, or the lookups throw.
            foreach (Data.Classes.IDCountData ruinData in cityData.RuinList)
            {
                if (ruinData.Count == 1)
                {
                    Sprite2D lockSpr = null;
                    if (!preLockSprDic.TryGetValue(ruinData.ID, out lockSpr))
                    {
                        lockSpr = new LockSpr(ruinData, cityData.Class, stage.spriteSeeds);
                    }
                    Vector2 spos = ruinList[ruinData.ID];
                    // Example: ruin ID 3 gives ruinList[3] = (5,5) and key 5005.
                    int position = (int)(spos.x * 1000 + spos.y);
                    Sprite2D baseSpr = baseSprDic[position];
                    baseSpr.mouseEnabled = false;
                    baseSpr.visible = false;

                    spos = basePosDic[position];
                    lockSpr.X = spos.x;
                    lockSpr.Y = spos.y;

                    lockSprDic.Add(ruinData.ID, lockSpr);
                    stage.maps[0].sprites.Add(lockSpr);
                    newSprList.Add(lockSpr);
                }
            }
            // Order in the list: buildings and locks, then upgrade, 10001, 10002, tech and soldier
            // markers, and "s_num" sprites last.
            newSprList.Sort();
            stage.maps[0].sprites.AddRange(newSprList);
            stage.maps[0].sprites.AddRange(upingSprDic.Values);
            stage.maps[0].sprites.AddRange(resSprDic10001.Values);
            stage.maps[0].sprites.AddRange(resSprDic10002.Values);
            stage.maps[0].sprites.AddRange(techSprDic.Values);
            stage.maps[0].sprites.AddRange(soldierSprDic.Values);
            stage.maps[0].sprites.AddRange(headbarSprList);
            #endregion
            return true;
        }
        /// <summary>
        /// Puts markers 60 units above the building. Example, default case at (400,300): one marker
        /// goes to (400,240); two go to (374,240) and (426,240). BuildRes 71001, 72001 and 73001
        /// shift both 10 to the right.
        /// </summary>
        void setSprXY(BuildingSpr buildSpr, Sprite2D spr, Sprite2D spr2 = null)
        {
            if (spr2 == null)
            {
                switch (buildSpr.data.BuildRes)
                {
                    case 71001:
                        spr.X = buildSpr.X + 10;
                        spr.Y = buildSpr.Y - 60;
                        break;
                    case 72001:
                        spr.X = buildSpr.X + 10;
                        spr.Y = buildSpr.Y - 60;
                        break;
                    case 73001:
                        spr.X = buildSpr.X + 10;
                        spr.Y = buildSpr.Y - 60;
                        break;
                    default:
                        spr.X = buildSpr.X;
                        spr.Y = buildSpr.Y - 60;
                        break;
                }
            }
            else
            {
                switch (buildSpr.data.BuildRes)
                {
                    case 71001:
                        spr.X = buildSpr.X + 10 - 26;
                        spr.Y = buildSpr.Y - 60;
                        spr2.X = buildSpr.X + 10 + 26;
                        spr2.Y = buildSpr.Y - 60;
                        break;
                    case 72001:
                        spr.X = buildSpr.X + 10 - 26;
                        spr.Y = buildSpr.Y - 60;
                        spr2.X = buildSpr.X + 10 + 26;
                        spr2.Y = buildSpr.Y - 60;
                        break;
                    case 73001:
                        spr.X = buildSpr.X + 10 - 26;
                        spr.Y = buildSpr.Y - 60;
                        spr2.X = buildSpr.X + 10 + 26;
                        spr2.Y = buildSpr.Y - 60;
                        break;
                    default:
                        spr.X = buildSpr.X - 26;
                        spr.Y = buildSpr.Y - 60;

                        spr2.X = buildSpr.X + 26;
                        spr2.Y = buildSpr.Y - 60;
                        break;
                }
            }


        }

        /// <summary>
        /// Removes the three handlers added in Init, so a released scene no longer receives collect
        /// replies or chat events.
        /// </summary>
        public void Release()
        {
            Data.GameData.gameData.OnSendCmdReturn -= new GameEventHandler(On_My_CityCollectRes);
            MyGUI.ChatUI.OnChatShow -= new MyGUI.ChatUI.Callback(ChatUI_OnChatShow);
            MyGUI.ChatUI.OnChatHide -= new MyGUI.ChatUI.Callback(ChatUI_OnChatHide);
        }
        /// <summary>
        /// Clears both selection fields and starts closing every sidebar. The references stay until
        /// each sidebar's OnGUI reports it is finished.
        /// </summary>
        void Normal_Init()
        {
            nextSpr = null;
            selectSpr = null;
            if (buildSidebar != null)
            {
                buildSidebar.Close();
            }
            if (buildingSidebar != null)
            {
                buildingSidebar.Close();
            }
            if (unlockSidebar != null)
            {
                unlockSidebar.Close();
            }
        }
        /// <summary>
        /// Drag state: mouseDown means the press began on the map, and dragSpeed is the per-call
        /// camera motion. The start time and position measure a flick.
        /// </summary>
        bool mouseDown = false;
        Vector2 dragSpeed;
        float doDragStartTime = 0;
        Vector2 doDragStartPos;
        bool doDrag = false;
        /// <summary>
        /// Input is read only when enabled. The glide at the end runs either way, so a flick keeps
        /// coasting while input is disabled.
        /// </summary>
        void mapLogic(bool enabled)
        {
            if (enabled)
            {
                Vector2 pos = Touch.position;
                // With no sidebar for the current state, the rect stays empty and contains no
                // point.
                Rect rect = new Rect();
                if (curState == State.Build && buildSidebar != null)
                {
                    rect = new Rect(buildSidebar.rect);
                }
                if (curState == State.Building && buildingSidebar != null)
                {
                    rect = new Rect(buildingSidebar.rect);
                }
                if (curState == State.Unlock && unlockSidebar != null)
                {
                    rect = new Rect(unlockSidebar.rect);
                }

                if (Touch.IsDown)
                {
                    // A press counts as a map press only if it lands outside the active sidebar,
                    // the system buttons and the top bar.
                    mouseDown = !rect.Contains(pos) && !SystemUI.SystemBtns.systemBtns.IsOver(pos) && !topBar.IsOver(pos);
                    doDrag = true;
                    dragSpeed = new Vector2(0, 0);
                    doDragStartTime = Time.time;
                    // Stored in units scaled by the camera, to match the release position used
                    // below.
                    doDragStartPos = pos / stage.camera.scale;
                }

                {
                    if (Touch.IsZoom)//处理地图缩放
                    {
                        // Zoom and drag are applied only when CurNewerTask is 0. Zooming also
                        // stops any glide.
                        if (GameData.gameData.userData.CurNewerTask == 0)
                        {
                            // Multiplies the current scale by the pinch delta and stores it in the
                            // static field, so the next city scene keeps it.
                            scale = stage.camera.scale * Touch.ZoomDelta;
                            stage.camera.SetScale(scale);
                        }
                        dragSpeed = Vector2.zero;
                    }
                    else if (mouseDown)
                    {
                        if (Touch.IsClick)//处理建筑物的选择
                        {
                            OnMouseClick();
                        }
                        if (Touch.IsDrag)//处理地图的拖动
                        {
                            if (GameData.gameData.userData.CurNewerTask == 0)
                            {
                                // The drag delta is negated and divided by the zoom so the map
                                // follows the finger; at scale 0.5, a 10-pixel drag moves the
                                // camera 20 units.
                                dragSpeed = new Vector2(-Touch.DragDelta.x / stage.camera.scale, -Touch.DragDelta.y / stage.camera.scale);
                            }
                        }
                    }
                }
                // On release, a drag shorter than 0.5 seconds becomes a flick; any other drag
                // stops the camera.
                if (!Touch.IsDownOrHold)
                {
                    mouseDown = false;
                    if (doDrag)
                    {
                        if (dragSpeed != Vector2.zero
                            && Time.time - doDragStartTime < 0.5f)
                        {
                            // Speed = distance × fixedDeltaTime / duration. Example: 100 units
                            // over 0.25 s with fixedDeltaTime 0.02 gives 8 units per call.
                            float timeScale = Time.fixedDeltaTime / (Time.time - doDragStartTime);
                            dragSpeed = (doDragStartPos - pos / stage.camera.scale) * timeScale;

                        }
                        else
                        {
                            dragSpeed = Vector2.zero;
                        }
                        doDrag = false;
                    }
                }
            }
            // Each call moves the camera and keeps 85% of the speed; after 20 calls, about 4% is
            // left.
            if (dragSpeed.x != 0 || dragSpeed.y != 0)//处理拖动的滑行速度
            {
                stage.camera.MovePos(dragSpeed.x, dragSpeed.y);
                dragSpeed.x *= 0.85f;
                dragSpeed.y *= 0.85f;
            }
        }

        /// <summary>
        /// With no build sidebar there is nothing to show, so it asks for Normal at once. The
        /// transition loop in Logic handles that in the same call.
        /// </summary>
        void Build_Init()
        {
            if (buildSidebar != null)
            {
                buildSidebar.TransToShow();
            }
            else
            {
                nextState = State.Normal;
            }
            if (buildingSidebar != null)
            {
                buildingSidebar.Close();
            }
            if (unlockSidebar != null)
            {
                unlockSidebar.Close();
            }
        }
        /// <summary>
        /// Shows the building sidebar, if it exists, and closes the other two.
        /// </summary>
        void Building_Init()
        {
            if (buildingSidebar != null)
            {
                buildingSidebar.TransToShow();
            }
            if (buildSidebar != null)
            {
                buildSidebar.Close();
            }
            if (unlockSidebar != null)
            {
                unlockSidebar.Close();
            }
        }
        /// <summary>
        /// Shows the unlock sidebar, if it exists, and closes the other two.
        /// </summary>
        void Unlock_Init()
        {
            if (unlockSidebar != null)
            {
                unlockSidebar.TransToShow();
            }
            if (buildingSidebar != null)
            {
                buildingSidebar.Close();
            }
            if (buildSidebar != null)
            {
                buildSidebar.Close();
            }
        }

        /// <summary>
        /// Per-frame order: hot-sale check, sprite animation, tutorial camera, collect queue,
        /// periodic refresh, selection handling, state transitions, then map input.
        /// </summary>
        public void Logic(bool enabled)
        {
            // The first firing stops the timer and raises a flag. The flag stays set until no
            // tutorial task is active and no popup is open.
            if (hotSaleTimer.Logic())
            {
                hotSaleTimer.Stop();
                beginCheckHotSale = true;
            }

            if (GameData.gameData.userData.CurNewerTask == 0
                && beginCheckHotSale && Game.game.popupManager.popupWindows.Count == 0)
            {
                CheckHotSale();
                beginCheckHotSale = false;
            }
            preNewerTask = GameData.gameData.userData.CurNewerTask;
            // Advances each sprite one step. A NumSpr whose Logic returns true is collected and
            // removed after the loop.
            if (stage != null)//处理城市进度条
            {
                List<Sprite2D> removedSprList = new List<Sprite2D>();
                foreach (Sprite2D spr in stage.maps[0].sprites)
                {
                    if (spr is BuildingSpr)
                    {
                        ((BuildingSpr)spr).Logic();
                    }
                    else if (spr is UpSpr)
                    {
                        ((UpSpr)spr).Logic();
                    }
                    else if (spr is NumSpr)
                    {
                        if (((NumSpr)spr).Logic())
                        {
                            removedSprList.Add(spr);
                        }
                    }
                    else
                    {
                        spr.NextFrameLoop();
                    }
                }
                foreach (Sprite2D spr in removedSprList)
                {
                    stage.maps[0].sprites.Remove(spr);
                }

            }
            //新手引导程序中改变镜头位置
            if (GameData.gameData.userData.CurNewerTask >= 91007 && GameData.gameData.userData.CurNewerTask < 91017 ||
                GameData.gameData.userData.CurNewerTask >= 92007 && GameData.gameData.userData.CurNewerTask < 92017 ||
                GameData.gameData.userData.CurNewerTask >= 93007 && GameData.gameData.userData.CurNewerTask < 93017)
            {
                // Tasks 91007–91016, 92007–92016 and 93007–93016 pin the camera to (380,250). Any
                // other positive task pins it to (610,125). Both override dragging every frame.
                stage.camera.SetPos(380.0f, 250.0f);
            }
            else if (GameData.gameData.userData.CurNewerTask > 0)
            {
                stage.camera.SetPos(610.0f, 125.0f);
            }
            //资源采集
            if (collectNext && collectResSendQueue != null && collectResSendQueue.Count > 0)
            {
                // A queued request is sent only after a reply sets collectNext. Because
                // OnMouseClick sends directly only when nothing is pending, at most one collect
                // request is in flight.
                int buildID = collectResSendQueue.Dequeue();
                collectResSerialnoDic.Add(GameData.gameData.SendCmd(GameCmd.My_CityCollectRes, false, cityID, buildID), buildID);
                collectNext = false;
            }

            //刷新城市数据
            if (timer.Logic())
            {
                // The city has disappeared from the user data, so the scene leaves for the space
                // or planet scene.
                if (!Refresh(false))
                {
                    OnSystemUICallback();
                }
            }

            //处理UI逻辑
            if (nextSpr != selectSpr)
            {
                // With OldRoleID > 0, only buildings open a sidebar; locks and tiles are just
                // highlighted. Otherwise, each sprite type opens its own sidebar.
                if (nextSpr != null)
                {
                    if (cityData.OldRoleID > 0)
                    {
                        if (nextSpr is BuildingSpr)
                        {
                            if (curState != State.Building)
                            {
                                nextState = State.Building;
                            }

                            if (buildingSidebar != null)
                            {
                                // An existing sidebar is refilled with SetData, so a new sidebar
                                // is created only the first time.
                                buildingSidebar.SetData(GameData.gameData.userData.Race, cityID, ((BuildingSpr)nextSpr).data.ID, BuildingSidebarCallback);
                            }
                            else
                            {
                                buildingSidebar = new MyGUI.BuildingSidebar(GameData.gameData.userData.Race, cityID, ((BuildingSpr)nextSpr).data.ID, BuildSidebarCallback);
                            }
                            selectSpr = nextSpr;
                        }
                        else if (nextSpr is LockSpr)
                        {
                            selectSpr = nextSpr;
                        }
                        else if (nextSpr.extra > 0)
                        {
                            selectSpr = nextSpr;
                        }
                    }
                    else
                    {
                        if (nextSpr is BuildingSpr)
                        {
                            if (curState != State.Building)
                            {
                                nextState = State.Building;
                            }

                            if (buildingSidebar != null)
                            {
                                buildingSidebar.SetData(GameData.gameData.userData.Race, cityID, ((BuildingSpr)nextSpr).data.ID, BuildingSidebarCallback);
                            }
                            else
                            {
                                buildingSidebar = new MyGUI.BuildingSidebar(GameData.gameData.userData.Race, cityID, ((BuildingSpr)nextSpr).data.ID, BuildSidebarCallback);
                            }
                            selectSpr = nextSpr;
                        }
                        else if (nextSpr is LockSpr)
                        {
                            if (curState != State.Unlock)
                            {
                                nextState = State.Unlock;
                            }
                            if (unlockSidebar != null)
                            {
                                unlockSidebar.setData(cityData.CityID, ((LockSpr)nextSpr).data.ID, cityData.Class, BuildSidebarCallback);
                            }
                            else
                            {
                                unlockSidebar = new MyGUI.UnlockSidebar(cityData.CityID, ((LockSpr)nextSpr).data.ID, cityData.Class, BuildSidebarCallback);
                            }
                            selectSpr = nextSpr;
                        }
                        else if (nextSpr.extra > 0)
                        {
                            // Decodes the tile's extra value: 4006 gives lv 4 and buildAt 6. The
                            // int division already truncates, so FloorToInt does not change the
                            // result for positive values.
                            int lv = Mathf.FloorToInt(nextSpr.extra / 1000);
                            int buildAt = nextSpr.extra % 1000;

                            if (curState != State.Build)
                            {
                                nextState = State.Build;
                            }
                            if (buildSidebar != null)
                            {
                                buildSidebar.SetXY(lv, buildAt);
                            }
                            else
                            {
                                buildSidebar = new MyGUI.BuildSidebar(cityID, lv, buildAt, BuildSidebarCallback);
                            }
                            selectSpr = nextSpr;
                        }
                    }
                }
                else
                {
                    // Deselecting returns to Normal, which also closes any open sidebars.
                    if (curState != State.Normal)
                    {
                        nextState = State.Normal;
                    }
                    selectSpr = nextSpr;
                }
            }
            // An init step can request another state, as Build_Init does when it has no sidebar.
            // That request is handled in this same call.
            while (nextState != State.None)
            {
                curState = nextState;
                nextState = State.None;
                if (curState == State.Normal)
                {
                    Normal_Init();
                }
                if (curState == State.Build)
                {
                    Build_Init();
                }
                if (curState == State.Building)
                {
                    Building_Init();
                }
                if (curState == State.Unlock)
                {
                    Unlock_Init();
                }
            }
            // Runs after the transitions, so the hit-test rect reflects the sidebar that is now
            // active.
            mapLogic(enabled);

            // Share manager logic runs every frame, after the city's own logic.
            MyGUI.Share.ShareManager.instance.Logic(true);
        }
        #region UI
        /// <summary>
        /// 更新画面输出
        /// </summary>
        public void Render()
        {
            // The city is not drawn while chat is shown.
            if (stage != null && !isChatShow)
            {
                stage.Render();
            }
        }

        Texture lvPanel = null;
        public void OnGUI(bool enabled)
        {
            // cityData is null when Refresh failed to find the city.
            if (cityData == null)
                return;

            if (isChatShow)
                return;

            GUI.enabled = true;
            // Same sidebar rect as in mapLogic, passed to the top bar and system buttons.
            Rect rect = new Rect();
            if (curState == State.Build && buildSidebar != null)
            {
                rect = new Rect(buildSidebar.rect);
            }
            if (curState == State.Building && buildingSidebar != null)
            {
                rect = new Rect(buildingSidebar.rect);
            }
            if (curState == State.Unlock && unlockSidebar != null)
            {
                rect = new Rect(unlockSidebar.rect);
            }

            // For each BuildingSpr in view, maps the world point (X, Y+15) to the screen through
            // the camera transform and draws a 25×21 badge. Its left edge is 12 to the left of
            // that point and its top 21 above it.
            if (SaveData.saveData.ShowBuildingLv)
            {
                foreach (Sprite2D spr in stage.maps[0].spritesInCamera)
                {
                    if (spr is BuildingSpr)
                    {
                        BuildingSpr buildSpr = spr as BuildingSpr;
                        string lv = (buildSpr.data.Level).ToString();
                        Vector3 pos = stage.camera.Trans.MultiplyPoint3x4(new Vector3(buildSpr.X, buildSpr.Y + 15, 0));
                        Rect r = new Rect(
                            pos.x - 12,
                            pos.y - 21,
                            25,
                            21);
                        if (lvPanel != null)
                        {
                            GUI2X.DrawTexture(r, lvPanel);
                        }
                        GUI.color = Color.white;

                        // The level text is drawn one unit higher than the badge.
                        GUI2X.Label(r.Offset(new Vector2(0, -1)), lv, textStyleM);
                    }
                }
            }

            topBar.OnGUI(enabled, rect);
            SystemUI.SystemBtns.systemBtns.OnGUI(enabled, rect, OnSystemUICallback);

            // When a sidebar's OnGUI returns true, its reference is dropped. The state returns to
            // Normal only if that sidebar's state is still active, so a sidebar that finishes
            // closing after another opened does not undo the change.
            if (buildSidebar != null)
            {
                if (buildSidebar.OnGUI(enabled))
                {
                    buildSidebar = null;
                    if (curState == State.Build)
                    {
                        nextState = State.Normal;
                    }
                }
            }
            if (buildingSidebar != null)
            {
                if (buildingSidebar.OnGUI(enabled))
                {
                    buildingSidebar = null;
                    if (curState == State.Building)
                    {
                        nextState = State.Normal;
                    }
                }

            }

            if (unlockSidebar != null)
            {
                if (unlockSidebar.OnGUI(enabled))
                {
                    unlockSidebar = null;
                    if (curState == State.Unlock)
                    {
                        nextState = State.Normal;
                    }
                }

            }
        }
        #endregion

        /// <summary>
        /// Leaving the main city opens SpaceScene with no argument; leaving any other city opens
        /// PlanetScene with that city's ID.
        /// </summary>
        protected void OnSystemUICallback()
        {
            if (cityID == GameData.gameData.userData.MainCityID)
            {
                Game.game.ChangeScene(new Scene.Space.SpaceScene(), null);
            }
            else
            {
                Game.game.ChangeScene(new Scene.Planet.PlanetScene(), cityID);
            }
        }

        /// <summary>
        /// A Close result requests Normal. A null result clears nextSpr, so Logic deselects and
        /// then returns to Normal.
        /// </summary>
        protected void BuildSidebarCallback(MyGUI.UIResult r)
        {
            if (r != null)
            {
                switch (r.cmd)
                {
                    case MyGUI.UIResult.CMD.Close:
                        nextState = State.Normal;
                        break;
                }
            }
            else
            {
                nextSpr = null;
            }
        }
        /// <summary>
        /// Same handling as BuildSidebarCallback: Close goes to Normal, and null clears the pending
        /// selection.
        /// </summary>
        protected void BuildingSidebarCallback(MyGUI.UIResult r)
        {
            if (r != null)
            {
                switch (r.cmd)
                {
                    case MyGUI.UIResult.CMD.Close:
                        nextState = State.Normal;
                        break;
                }
            }
            else
            {
                nextSpr = null;
            }
        }
        /// <summary>
        /// Converts the tap to world space as screen / scale + camera position; at scale 0.5 with
        /// the camera at (100,50), a tap at (200,100) gives (500,250).
        /// </summary>
        protected void OnMouseClick()
        {
            //处理map上的点击
            Camera2D camera = stage.camera;
            Vector2 mousePosition = Touch.position;
            Vector2 worldPosition = new Vector2(mousePosition.x / camera.scale + camera.x, mousePosition.y / camera.scale + camera.y);
            Sprite2D selectSpr = null;

            // Tests the first rect of each sprite's first cdGroup, offset by the sprite's
            // position. The scan runs from the end without breaking, so the hit with the lowest
            // list index wins.
            for (int i = stage.maps[0].sprites.Count - 1; i >= 0; i--)
            {
                Sprite2D spr = stage.maps[0].sprites[i];

                // Hidden or disabled sprites are skipped, such as base tiles hidden under
                // buildings.
                if (!spr.mouseEnabled || !spr.visible)
                {
                    continue;
                }
                if (spr.cdGroups == null || spr.cdGroups.Length == 0)
                {
                    continue;
                }

                Rect r = spr.cdGroups[0][0];
                Rect r2 = new Rect(spr.X + r.x, spr.Y + r.y, r.width, r.height);
                if (r2.Contains(worldPosition))
                {
                    selectSpr = spr;
                }
            }
            // Tapping the current selection again does nothing.
            if (this.selectSpr != selectSpr)
            {
                BuildingSpr buildingSpr = selectSpr as BuildingSpr;
                // A tap on a finished, resource-producing building when OldRoleID is 0 tries to
                // collect instead of selecting.
                if (buildingSpr != null
                    && cityData.OldRoleID == 0
                    && buildingSpr.data.AddResID > 0
                    && buildingSpr.data.Status != BuildData.BuildStatus.Building
                    && buildingSpr.data.Status != BuildData.BuildStatus.BuildWait)
                {
                    //判断资源采集时间是否到了
                    if (TimeUtil.getTimeRemaining(buildingSpr.data.NextCollectTime).TotalMilliseconds <= 0 ||
                        (!collect10001 && buildingSpr.data.AddResID == 10001 &&
                        (GameData.gameData.userData.CurNewerTask == 91003
                        || GameData.gameData.userData.CurNewerTask == 92003
                        || GameData.gameData.userData.CurNewerTask == 93003))
                        || (!collect10002 && buildingSpr.data.AddResID == 10002 &&
                        (GameData.gameData.userData.CurNewerTask == 91004
                        || GameData.gameData.userData.CurNewerTask == 92004
                        || GameData.gameData.userData.CurNewerTask == 93004)))
                    {
                        // A building already waiting for a reply or already queued is not added
                        // again; the sound still plays.
                        if (!collectResSerialnoDic.ContainsValue(buildingSpr.data.ID) && !collectResSendQueue.Contains(buildingSpr.data.ID))
                        {
                            // Sent immediately only when nothing is pending; otherwise queued for
                            // Logic to send once the current reply arrives.
                            if (collectResSendQueue.Count == 0 && collectResSerialnoDic.Count == 0)
                            {
                                collectResSerialnoDic.Add(GameData.gameData.SendCmd(GameCmd.My_CityCollectRes, false, cityData.CityID, buildingSpr.data.ID), buildingSpr.data.ID);
                            }
                            else
                            {
                                collectResSendQueue.Enqueue(buildingSpr.data.ID);
                            }
                            // During a tutorial task, the first collect of each resource sets its
                            // flag, so the forced-ready rule in Refresh stops applying to that
                            // resource.
                            if (GameData.gameData.userData.CurNewerTask > 0)
                            {
                                collect10001 = buildingSpr.data.AddResID == 10001 ? true : collect10001;
                                collect10002 = buildingSpr.data.AddResID == 10002 ? true : collect10002;
                            }
                        }
                        Game.sfxSource.PlayOneShot(Sound.Collect);
                    }
                    else
                    {
                        // The resource is not ready yet, so the tap selects the building instead.
                        nextSpr = selectSpr;
                    }
                }
                else
                {
                    nextSpr = selectSpr;
                }
            }
        }
        bool isChatShow = false;
        bool collectNext = false;
        int preNewerTask = 0;
        /// <summary>
        /// Ignores other commands and serial numbers not in the dictionary, such as replies to
        /// requests sent before a stage reload reset it.
        /// </summary>
        protected void On_My_CityCollectRes(GameEventArgs e)
        {
            if (e.cmd == GameCmd.My_CityCollectRes && collectResSerialnoDic.ContainsKey(e.serialNo))
            {
                collectResSerialnoDic.Remove(e.serialNo);               

                // Only code "0" reads the CollectRes element. It then shows a NumSpr 50 units
                // above the building and refreshes so the marker disappears.
                if (e.code == "0")
                {
                    var collectRes = e.data.Element("CollectRes");
                    int buildID = collectRes.Element("BuildID").Int32Value();
                    int resID = collectRes.Element("AddResID").Int32Value();
                    int addRes = collectRes.Element("AddResCount").Int32Value();

                    BuildingSpr res;
                    
                    if (builderSprDic.TryGetValue(buildID, out res))
                    {
                        NumSpr numSpr = new NumSpr(res.X, res.Y - 50, stage.spriteSeeds);
                        // The text starts with "a+" for resource 10001 and "b+" for any other
                        // resource ID, followed by the amount.
                        numSpr.str = resID == 10001 ? "a+" + addRes : "b+" + addRes;
                        stage.maps[0].sprites.Add(numSpr);
                    }
                    Refresh(false);
                }

                // Set whether or not the reply succeeded, so the next queued building is sent on
                // the next Logic call.
                collectNext = collectResSendQueue.Count > 0;
            }
        }

        /// <summary>
        /// Instance flags, so each new CityScene starts with both tutorial forced-ready rules
        /// active.
        /// </summary>
        bool collect10001 = false;
        bool collect10002 = false;
        /// <summary>
        /// Starts at 0, so the first Refresh with a different city class forces a stage load.
        /// </summary>
        int preCityClazz = 0;
        protected GUIStyle textStyleM = null;

        bool beginCheckHotSale = false;
        Core.Timer hotSaleTimer = null;


        /// <summary>
        /// Indexed by ruin ID and giving tile X and Y; Refresh turns each pair into the key
        /// X*1000+Y. Entry 0 gives key 0, which no base tile has, because only tiles with extra
        /// &gt; 0 are recorded.
        /// </summary>
        Vector2[] ruinList = new Vector2[]
        {
            new Vector2 (0, 0), 
            new Vector2 (6, 5), new Vector2 (6, 4), new Vector2 (5, 5), new Vector2 (5, 4),
            new Vector2 (5, 3), new Vector2 (4, 6), new Vector2 (4, 5), new Vector2 (4, 4),
            new Vector2 (3, 5), new Vector2 (3, 4), new Vector2 (2, 4), new Vector2 (2, 3),
            new Vector2 (2, 2), new Vector2 (1, 5), new Vector2 (1, 4), new Vector2 (1, 3), 
            new Vector2 (6, 3), new Vector2 (6, 2), new Vector2 (6, 1), new Vector2 (5, 2),
        };
    }
}
