/*
 * Drives the visible battle scene on top of a BattleField simulation. Init loads the stage, sprite
 * seeds and camera, then Play creates the BattleField, subscribes to its events, and builds one
 * sprite for each unit that has a matching seed. The event handlers keep sprite dictionaries for
 * units, bullets and effects in step with the simulation and play throttled sound effects. Each
 * Logic tick counts down sound slots, applies drag and zoom to the camera, steps the battle and,
 * once it ends, uploads the result and shows a statistics popup. Render draws the stage and a
 * three-digit countdown, and OnGUI draws both hero panels, skill cooldowns and the exit button.
 * Release undoes Play's subscriptions and keeps the camera scale for the next scene instance.
 */
using UnityEngine;
using System.Collections.Generic;
using Data;
using Data.Classes;
using Scene.War.Core;

namespace Scene.War
{
    public class BattleFieldScene:IScene
    {
        const bool fast = false;
        GameObject sfxSeed;

        /// <summary>
        /// Set to false by Init and Release, and set to true only when Logic first sees the battle
        /// end and opens the statistics popup.
        /// </summary>
        public static bool complete = false;

        Scene.War.Core.BattleField bf;

        /// <summary>
        /// Maps each simulated unit to its sprite. Units whose id has no sprite seed never get an
        /// entry, so the handlers skip their events through TryGetValue.
        /// </summary>
        public Dictionary<Unit, UnitUI> unitDic = new Dictionary<Unit, UnitUI>();
        Dictionary<Bullet, BulletUI> bulletDic = new Dictionary<Bullet, BulletUI>();
        /// <summary>
        /// Holds the live effect sprites. An effect leaves this set and the map once its own Logic
        /// returns true.
        /// </summary>
        HashSet<EffectUI> effectDic = new HashSet<EffectUI>();
        /// <summary>
        /// Keyed by audio resource name. Each name gets one AudioSource, which Release destroys.
        /// </summary>
        Dictionary<string, AudioBuff> audioDic = new Dictionary<string, AudioBuff>();

        Stage stage;
        public string SceneName { get { return "BattleField"; } }

        /// <summary>
        /// Countdown in ticks. Render shows frame / 30 as seconds, so 9000 starts the display at
        /// 300. Logic lowers it by one each tick until the statistics popup exists and never lets
        /// it go below 0.
        /// </summary>
        int frame = 9000;
        /// <summary>
        /// Digit sprite. Its current frame index is used as the digit to draw.
        /// </summary>
        Sprite2D num;

        Data.Classes.BattleData warData;

        #region buffIcon
        public Sprite2D buffIcon_atkUp;
        public Sprite2D buffIcon_defUp;
        public Sprite2D buffIcon_spdDown;
        public Sprite2D buffIcon_defDown;
        #endregion

        /// <summary>
        /// Playback bookkeeping for one sound. Each idles slot holds the seconds left of one
        /// overlapping play, so at most two copies sound at once.
        /// </summary>
        class AudioBuff
        {
            public AudioSource audioSource;
            public float[] idles = new float[2];
        }

        BattleStatistics battleStatistics;

        /// <summary>
        /// True from a touch-down outside the exit button until the touch ends. Only then may
        /// dragging move the camera.
        /// </summary>
        bool doDrag;

        /// <summary>
        /// args must be a BattleData, or the cast throws. InitGUI runs first because Logic reads
        /// exitRect, and the stage must be loaded before Play looks up unit seeds in it.
        /// </summary>
        public void Init(object args)
        {
            complete = false;
            InitGUI();

            stage = new Stage();

            stage.LoadStage("war", "bf1");
            num = stage.spriteSeeds["num"];
            num.pos = new Vector2(Game.screenWidth / 2, 20);

            // All four buff icons are independent clones of the shared "buff" seed, each switched
            // to its own animation.
            buffIcon_atkUp = stage.spriteSeeds["buff"].Clone();
            buffIcon_atkUp.ChangeAnim("atkUp");
            buffIcon_defUp = stage.spriteSeeds["buff"].Clone();
            buffIcon_defUp.ChangeAnim("defUp");
            buffIcon_spdDown = stage.spriteSeeds["buff"].Clone();
            buffIcon_spdDown.ChangeAnim("spdDown");
            buffIcon_defDown = stage.spriteSeeds["buff"].Clone();
            buffIcon_defDown.ChangeAnim("defDown");

            stage.camera.SetPosCenter(480, 320);
            // Restores the zoom the player left the previous battle scene with, which Release
            // stored in lastScale.
            stage.camera.SetScale(lastScale);

            warData = (Data.Classes.BattleData)args;

            Play();

            // The music is restarted only when a different clip is playing, so re-entering during
            // combat music does not cut it off.
            if (Game.bgmSource.clip != Sound.combat)
            {
                Game.bgmSource.Stop();
                Game.bgmSource.clip = Sound.combat;
                Game.bgmSource.Play();
            }
            sfxSeed = GameObject.Find("SfxSeed");
        }
        /// <summary>
        /// Camera scale shared across scene instances. Release writes it, and the game's static
        /// reset event sets it back to 1.
        /// </summary>
        public static float lastScale = 1;
        static void Game_OnRestStaticValue()
        {
            lastScale = 1;
        }
        /// <summary>
        /// The static constructor runs once per type, so the reset handler is subscribed only once
        /// however many scenes are created.
        /// </summary>
        static BattleFieldScene()
        {
            Game.OnRestStaticValue += Game_OnRestStaticValue;
        }
        /// <summary>
        /// Removes exactly the handlers Play attached, so the BattleField no longer calls into this
        /// scene. It also destroys the AudioSources created in bf_SEAdded and switches the music
        /// back to Sound.game.
        /// </summary>
        public void Release()
        {
            if (stage != null)
                lastScale = stage.camera.scale;
            if (bf != null)
            {
                bf.UnitChangeAni -= bf_UnitChangeAni;
                bf.UnitRemoved -= bf_UnitRemoved;

                bf.BulletAdded -= bf_BulletAdded;
                bf.BulletRemoved -= bf_BulletRemoved;
                bf.BulletChangeAni -= bf_BulletChangeAni;

                bf.EffectAdded -= bf_EffectAdded;
                bf.SEAdded -= bf_SEAdded;

            }
            complete = false;
            foreach (AudioBuff ab in audioDic.Values)
            {
                UnityEngine.Object.Destroy(ab.audioSource.gameObject);
            }
            audioDic.Clear();

            Game.bgmSource.clip = Sound.game;
            Game.bgmSource.Play();
        }
        /// <summary>
        /// Each call creates a fresh BattleField. Handlers are attached before bf.Init, so any
        /// event Init raises is already handled. stage and warData must be set beforehand.
        /// </summary>
        public void Play()
        {
            bf = new BattleField();

            bf.UnitChangeAni += bf_UnitChangeAni;
            bf.UnitRemoved += bf_UnitRemoved;

            bf.BulletAdded += bf_BulletAdded;
            bf.BulletRemoved += bf_BulletRemoved;
            bf.BulletChangeAni += bf_BulletChangeAni;

            bf.EffectAdded += bf_EffectAdded;
            bf.SEAdded += bf_SEAdded;

            bf.Init(warData);

            // Hero portraits are loaded from "icon/hero/" plus the army's head name, with
            // "icon/hero/default" used when that resource does not exist.
            heroHead1 = (Texture2D)Resources.Load("icon/hero/" + bf.attacker.armyData.head);
            if (heroHead1 == null)
                heroHead1 = (Texture2D)Resources.Load("icon/hero/default");
            heroHead2 = (Texture2D)Resources.Load("icon/hero/" + bf.defender.armyData.head);
            if (heroHead2 == null)
                heroHead2 = (Texture2D)Resources.Load("icon/hero/default");

            // Units are matched to seeds by their id as text. A unit with no seed gets no sprite.
            // unitDic.Add throws if the same Unit object shows up twice across both loops.
            foreach (Unit u in bf.attacker.units)
            {
                {
                    Sprite2D seed;

                    if (stage.spriteSeeds.TryGetValue(u.id.ToString(), out seed))
                    {
                        UnitUI uui = new UnitUI(this, u);
                        uui.CloneForm(seed);
                        uui.direct = 0;
                        uui.Logic();

                        stage.map.sprites.Add(uui);

                        unitDic.Add(u, uui);
                    }
                }
            }
            foreach (Unit u in bf.defender.units)
            {
                {
                    Sprite2D seed;

                    if (stage.spriteSeeds.TryGetValue(u.id.ToString(), out seed))
                    {
                        UnitUI uui = new UnitUI(this, u);
                        uui.CloneForm(seed);
                        uui.direct = 0;
                        uui.Logic();

                        stage.map.sprites.Add(uui);

                        unitDic.Add(u, uui);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when sound effects are off in the save data or the name is empty. The first
        /// request for a name clones sfxSeed's AudioSource, loads "audio/" plus the name, and fixes
        /// the volume. Later requests for that name keep the first volume.
        /// </summary>
        void bf_SEAdded(string audio, float volume)
        {
            if (!SaveData.saveData.Sfx)
                return;

            if (!string.IsNullOrEmpty(audio))
            {
                AudioBuff audioBuff;
                ;
                if (!audioDic.TryGetValue(audio, out audioBuff))
                {
                    audioBuff = new AudioBuff();
                    audioBuff.audioSource = (AudioSource)UnityEngine.Object.Instantiate(sfxSeed.audio);
                    audioBuff.audioSource.volume = volume;
                    audioBuff.audioSource.clip = (AudioClip)Resources.Load("audio/" + audio, typeof(AudioClip));
                    audioDic.Add(audio, audioBuff);
                }

                // A new play is refused while any slot started less than half a clip ago. With a
                // 1.0 s clip, delta is 0.5. A slot holding 0.7 s has played for 0.3 s, and 0.3 <
                // 0.5, so play becomes false.
                bool play = true;
                float sound = audioBuff.audioSource.clip.length;
                float delta = sound / audioBuff.idles.Length;
                int k = audioBuff.idles.Length;
                while (--k >= 0)
                {
                    if (audioBuff.idles[k] > 0)
                    {
                        if (sound - audioBuff.idles[k] < delta)
                        {
                            play = false;
                        }
                    }
                }
                if (play)
                {
                    //播放已经结束的最后一个sound
                    for (int i = audioBuff.idles.Length; --i >= 0; )
                    {
                        if (audioBuff.idles[i] <= 0)
                        {
                            // The slot is charged with the full clip length, and Logic counts it
                            // down. If both slots are still above zero, no free slot is found and
                            // nothing plays.
                            audioBuff.idles[i] = audioBuff.audioSource.clip.length;
                            audioBuff.audioSource.PlayOneShot(audioBuff.audioSource.clip);
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Effects are looked up by the effect's Name and carry its mirrored flag. Without a
        /// matching seed the event is ignored.
        /// </summary>
        void bf_EffectAdded(BFEventArgs e)
        {
            Sprite2D seed;
            if (stage.spriteSeeds.TryGetValue(e.effect.Name, out seed))
            {
                EffectUI effect = new EffectUI(e.effect, e.mirrored);
                effect.CloneForm(seed);
                stage.map.sprites.Add(effect);

                effectDic.Add(effect);
            }
        }

        void bf_BulletChangeAni(BFEventArgs e)
        {
            BulletUI bui;
            if (bulletDic.TryGetValue(e.bullet, out bui))
            {
                bui.ChangeAnim(e.ani);
            }
        }

        /// <summary>
        /// The sprite is removed only if one was made. Dictionary.Remove on a missing key is a
        /// no-op, so unknown bullets are harmless.
        /// </summary>
        void bf_BulletRemoved(BFEventArgs e)
        {
            BulletUI bui;
            if (bulletDic.TryGetValue(e.bullet, out bui))
            {
                stage.map.sprites.Remove(bui);
            }
            bulletDic.Remove(e.bullet);
        }

        /// <summary>
        /// bulletDic.Add throws if the same bullet is announced twice while still present.
        /// </summary>
        void bf_BulletAdded(BFEventArgs e)
        {
            Sprite2D seed;
            if (stage.spriteSeeds.TryGetValue(e.bullet.Name, out seed))
            {
                BulletUI bui = new BulletUI(this, e.bullet);
                bui.CloneForm(seed);
                stage.map.sprites.Add(bui);

                bulletDic.Add(e.bullet, bui);
            }
        }

        /// <summary>
        /// The sprite and its entry are removed only when ComboCount is at most 1. Otherwise the
        /// unit's sprite stays on the map.
        /// </summary>
        void bf_UnitRemoved(BFEventArgs e)
        {
            Unit u = e.unit;
            if (u.ComboCount <= 1)
            {
                UnitUI uui;
                if (unitDic.TryGetValue(u, out uui))
                {
                    stage.map.sprites.Remove(uui);
                }
                unitDic.Remove(u);
            }
        }

        void bf_UnitChangeAni(BFEventArgs e)
        {
            UnitUI uui;
            if (unitDic.TryGetValue(e.unit, out uui))
            {
                uui.ChangeAnim(e.ani);
                if (e.ani == "move")
                {
                    // Entering "move" starts at a random frame, so units that start walking
                    // together do not animate in lockstep.
                    uui.curFrame = (int)(UnityEngine.Random.value * uui.curAnim.frames.Length);
                }
            }
        }

        /// <summary>
        /// enabled gates only camera input. Sound countdown and the battle simulation run
        /// regardless.
        /// </summary>
        public void Logic(bool enabled)
        {
#region audioLogic
            // Each tick subtracts Time.fixedDeltaTime from every active slot. This is what frees
            // slots for bf_SEAdded.
            foreach (AudioBuff au in audioDic.Values)
            {
                int k = au.idles.Length;
                while (--k >= 0)
                {
                    if (au.idles[k] > 0)
                        au.idles[k] -= Time.fixedDeltaTime;
                }
            }
#endregion

#region 移动层
            if (enabled)
            {
                // The flag is true when the touch is outside the exit button, so pressing exit
                // never starts a drag.
                bool outsideExit = !exitRect.Contains(Touch.position);
                // The drag ends as soon as the touch is no longer down or held. When input is
                // disabled, the drag is cleared too, so re-enabling does not resume a stale drag.
                if (Touch.IsDown && outsideExit)
                {
                    doDrag = true;
                }
                if (!Touch.IsDownOrHold)
                {
                    doDrag = false;
                }
                // A zoom gesture takes precedence over dragging in the same tick. Drag deltas are
                // negated, so the camera moves opposite to the finger.
                if (Touch.IsZoom)
                {
                    stage.camera.SetScale(stage.camera.scale * Touch.ZoomDelta);
                }
                else
                {
                    if (doDrag && Touch.IsDrag)
                    {
                        stage.camera.MovePos(-Touch.DragDelta.x, -Touch.DragDelta.y);
                    }
                }
            }
            else
                doDrag = false;
#endregion

#region 战场层
            if (bf != null)
            {
                bool gameover = false;


                // The countdown freezes once the statistics popup exists.
                if (battleStatistics == null)
                {
                    frame--;
                    if (frame < 0)
                        frame = 0;
                }
                // bf.Logic still runs after the battle ends. The battleStatistics null check makes
                // the upload, popup and complete flag happen once.
                gameover = bf.Logic();
                if (gameover && battleStatistics == null)
                {
                    BattleData warData = bf.Result;
                    // The upload goes through the shared BattleProcessor, whose UploadResult sends
                    // its own battleField.version and its own frame count, not this scene's.
                    Game.game.battleProcessor.UploadResult(warData);
                    
                    battleStatistics = new BattleStatistics(warData);

                    Game.game.popupManager.AddPopup(battleStatistics);

                    complete = true;
                }
                // After game over, unit sprites stop updating while bullets and effects keep
                // playing out.
                if (gameover == false)
                {
                    foreach (UnitUI uui in unitDic.Values)
                    {
                        uui.Logic();
                    }
                }
                foreach (BulletUI bui in bulletDic.Values)
                {
                    bui.Logic();
                }
                // Finished effects are gathered first, because removing from effectDic while
                // iterating it would throw.
                HashSet<EffectUI> removed = new HashSet<EffectUI>();
                foreach (EffectUI eui in effectDic)
                {
                    if (eui.Logic())
                    {
                        removed.Add(eui);
                    }
                }
                //effect播放完了
                foreach (EffectUI eff in removed)
                {
                    stage.map.sprites.Remove(eff);
                    effectDic.Remove(eff);
                }
                //排序，z小者靠前
                stage.map.sprites.Sort((x, y) =>
                {
                    BFSprite xx = (BFSprite)x, yy = (BFSprite)y;
                    if (xx.priority != yy.priority)
                        return xx.priority - yy.priority;
                    return (xx.SortY == yy.SortY) ? 0 :
                        ((xx.SortY < yy.SortY) ? -1 : 1);
                });
            }
#endregion
        }
        /// <summary>
        /// Draws three digits of frame / 30, from hundreds down, 18 px apart starting 18 px left of
        /// center. For example, frame 4500 gives 150, drawn as frames 1, 5 and 0.
        /// </summary>
        public void Render()
        {
            stage.Render();
            num.X = Game.screenWidth / 2 - 18;
            int seconds = frame / 30;
            int divisor = 100;
            for (int i = 0; i < 3; i++)
            {
                num.curFrame = seconds / divisor;
                num.Render(Matrix4x4.identity);
                num.X += 18;
                seconds %= divisor;
                divisor /= 10;
            }
        }

        #region OnGUI
        Texture2D heroHead1;
        Texture2D heroHead2;
        Texture2D skillCooldown;
        GUIStyle heroNameStyle;
        GUIStyle heroPropStyle;

        GUIStyle exitBtnStyle;
        Rect exitRect;

        GUIStyle heroBgStyle;
        GUIStyle heroBg2Style;
        MyGUI.EquipIcon skillIcon; 
        /// <summary>
        /// The exit rectangle is 36x36, 2 px from the bottom-left corner. Logic also uses it to
        /// block drags that start on the button.
        /// </summary>
        void InitGUI()
        {
            heroNameStyle = new GUIStyle(GUIStyles.textFieldWhite);
            heroNameStyle.alignment = TextAnchor.MiddleCenter;
            heroNameStyle.clipping = TextClipping.Overflow;
            heroNameStyle.wordWrap = false;
            heroPropStyle = new GUIStyle(heroNameStyle);
            heroPropStyle.alignment = TextAnchor.MiddleLeft;

            int exitPadd = 2;
            int exitWidth = 36;
            int exitHeight = 36;
            int exitY = Game.screenHeight - exitHeight - exitPadd;
            exitRect = new Rect(exitPadd, exitY, exitWidth, exitHeight);
            exitBtnStyle = new GUIStyle();
            exitBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/exit", typeof(Texture2D));
            exitBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/exit_down", typeof(Texture2D));
            exitBtnStyle.overflow = new RectOffset(4, 3, 4, 2);

            //hero
            heroBgStyle = new GUIStyle();
            heroBgStyle.normal.background = (Texture2D)Resources.Load("gui/war/heroBg");
            heroBgStyle.border = new RectOffset(8, 16, 8, 16);
            heroBgStyle.overflow = new RectOffset(4, 4, 4, 4);
            heroBg2Style = new GUIStyle();
            heroBg2Style.normal.background = (Texture2D)Resources.Load("gui/war/heroBg2");
            heroBg2Style.border = new RectOffset(16, 8, 8, 16);
            heroBg2Style.overflow = new RectOffset(4, 4, 4, 4);

            skillIcon = new MyGUI.EquipIcon();

            skillCooldown = (Texture2D)Resources.Load("gui/war/cooldown");
        }
        /// <summary>
        /// The attacker panel sits at the top-left and the defender panel at the top-right with the
        /// portrait on the right. Under each panel is a row of three 20 px skill slots, 26 px
        /// apart.
        /// </summary>
        public void OnGUI(bool enabled)
        {
            // hero
            if (bf != null)
            {
                int padd = 4;
                int width = 180;
                int height = 40;
                Rect heroRect1 = new Rect(padd - 1, padd - 1, width + 2, height + 2);
                GUI2X.BeginGroup(heroRect1, heroBgStyle);
                {
                    GUI2X.BeginGroup(new Rect(1, 1, width, height));
                    {
                        int headWidth = 40;
                        int headHeight = 40;
                        GUI2X.DrawTexture(new Rect(0, 0, headWidth, headHeight), heroHead1);
                        int x = headWidth + 2;
                        int y = 0;
                        GUI2X.Label(new Rect(x, y, width - x, 14), bf.attacker.armyData.heroName, heroNameStyle);
                        y += 14;
                        // The two stat columns split what is left beside the portrait: (180 - 42 -
                        // 10) >> 1 = 64 px each.
                        int halfWidth = (width - x - 10) >> 1;
                        GUI2X.Label(new Rect(x, y, halfWidth, 14), "HP: " + bf.attacker.armyData.hp, heroPropStyle);
                        GUI2X.Label(new Rect(x + halfWidth, y, halfWidth, 14), "EP: " + bf.attacker.armyData.mp, heroPropStyle);
                        y += 13;
                        GUI2X.Label(new Rect(x, y, halfWidth, 14), "Atk: " + bf.attacker.armyData.attack, heroPropStyle);
                        GUI2X.Label(new Rect(x + halfWidth, y, halfWidth, 14), "Def: " + bf.attacker.armyData.armor, heroPropStyle);
                    }
                    GUI2X.EndGroup();
                }
                GUI2X.EndGroup();

                {
                    BattleData.ArmyData.SkillData[] skillDatas = bf.attacker.armyData.skillDatas;
                    Rect skillRect = new Rect(0, 0, 20, 20);
                    heroRect1.y = heroRect1.yMax + 4;

                    GUI2X.BeginGroup(heroRect1);
                    for (int i = 0; i < 3; i++)
                    {
                        // Slots past the army's skill list, or whose id is not in EquipRes, draw
                        // an empty icon. The same index i is used into skillManager.skills, so the
                        // two lists must line up.
                        if (i < skillDatas.Length)
                        {
                            EquipData ed;
                            if (GameData.gameData.envData.EquipRes.TryGetValue(skillDatas[i].id, out ed))
                            {
                                skillIcon.OnGUI(skillRect, ed.ResID, skillDatas[i].lv.ToString());
                                // The bar height is the elapsed fraction of the cooldown times 20.
                                // For cdTimer 5 of cooldown 20, that is (1 - 0.25) * 20 = 15. The
                                // 15 px group clips the texture drawn at y -5, so only its bottom
                                // 15 px show.
                                int delta = (int)((1 - (float)bf.attacker.skillManager.skills[i].cdTimer / bf.attacker.skillManager.skills[i].cooldown) * 20);
                                GUI2X.BeginGroup(new Rect(skillRect.xMax, 20 - delta, 4, delta));
                                GUI2X.DrawTexture(new Rect(0, delta - 20, 4, 20), skillCooldown);
                                GUI2X.EndGroup();
                            }
                            else
                            {
                                skillIcon.OnGUI(skillRect, (Texture)null, null);
                            }
                        }
                        else
                        {
                            skillIcon.OnGUI(skillRect, (Texture)null, null);
                        }
                        skillRect.x += 26;
                    }
                    GUI2X.EndGroup();
                }

                Rect heroRect2 = new Rect(Game.screenWidth - padd - width - 1, padd - 1, width + 2, height + 2);
                GUI2X.BeginGroup(heroRect2, heroBg2Style);
                GUI2X.BeginGroup(new Rect(1, 1, width, height));
                int headWidth1 = 40;
                int headHeight1 = 40;
                GUI2X.DrawTexture(new Rect(width - headWidth1, 0, headWidth1, headHeight1), heroHead2);
                int x1 = 0;
                int y1 = 0;
                GUI2X.Label(new Rect(x1, y1, width - headWidth1, 14), bf.defender.armyData.heroName, heroNameStyle);
                x1 = 10;
                y1 += 14;
                int halfWidth1 = (width - (headWidth1 + 2) - 10) >> 1;
                GUI2X.Label(new Rect(x1, y1, halfWidth1, 14), "HP: " + bf.defender.armyData.hp, heroPropStyle);
                GUI2X.Label(new Rect(x1 + halfWidth1, y1, halfWidth1, 14), "EP: " + bf.defender.armyData.mp, heroPropStyle);
                y1 += 13;
                GUI2X.Label(new Rect(x1, y1, halfWidth1, 14), "Atk: " + bf.defender.armyData.attack, heroPropStyle);
                GUI2X.Label(new Rect(x1 + halfWidth1, y1, halfWidth1, 14), "Def: " + bf.defender.armyData.armor, heroPropStyle);
                GUI2X.EndGroup();
                GUI2X.EndGroup();

                {
                    BattleData.ArmyData.SkillData[] skillDatas = bf.defender.armyData.skillDatas;
                    Rect skillRect = new Rect(0, 0, 20, 20);
                    heroRect2.y = heroRect2.yMax + 4;
                    // The last slot ends at 52 + 20 + 4 = 76 px, so starting 78 px left of the
                    // panel's right edge keeps the row inside it.
                    heroRect2.x = heroRect2.xMax - 78;
                    GUI2X.BeginGroup(heroRect2);
                    for (int i = 0; i < 3; i++)
                    {
                        if (i < skillDatas.Length)
                        {
                            EquipData ed;
                            if (GameData.gameData.envData.EquipRes.TryGetValue(skillDatas[i].id, out ed))
                            {
                                skillIcon.OnGUI(skillRect, ed.ResID, skillDatas[i].lv.ToString());
                                int delta = (int)((1 - (float)bf.defender.skillManager.skills[i].cdTimer / bf.defender.skillManager.skills[i].cooldown) * 20);
                                GUI2X.BeginGroup(new Rect(skillRect.xMax, 20 - delta, 4, delta));
                                GUI2X.DrawTexture(new Rect(0, delta - 20, 4, 20), skillCooldown);
                                GUI2X.EndGroup();
                            }
                            else
                            {
                                skillIcon.OnGUI(skillRect, (Texture)null, null);
                            }
                        }
                        else
                        {
                            skillIcon.OnGUI(skillRect, (Texture)null, null);
                        }
                        skillRect.x += 26;
                    }
                    GUI2X.EndGroup();
                }
            }
#endregion

            // Disabling GUI here greys out the exit button when input is off. Setting it back to
            // true afterwards keeps the state from leaking to later GUI code.
            GUI.enabled = enabled;
            //exit
            if (MyGUI.SoundButton.OnGUI(exitRect, string.Empty, exitBtnStyle))
            {
                Game.game.PopScene();
            }
            GUI.enabled = true;
        }

    }
}
