/*
 * Guides the player through a newcomer tutorial one scripted step at a time. Each frame Logic()
 * reads the task ID from user data, sets up the step at index step of that task's list in
 * scriptDic, then polls wait conditions and scene touches; CheckOnGUI() handles GUI-space clicks
 * and OnUIReturn handles description popups. OnGUI() draws a bobbing pointer beside click targets.
 * All of them share TaskID, step, the change flags, curScript and the touch flags. A timer
 * restarted while waiting on the server ends, on expiry, in a disconnection message and a return
 * to login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;
using Data;
using MyGUI.BuildingClasses;

namespace MyGUI
{
    /// <summary>
    /// All state lives in static fields, so one tutorial runs at a time. Game_OnRestStaticValue
    /// clears it through Init(), and the static constructor sets up the timer and the background
    /// style before any member is used.
    /// </summary>
    public static class TutorialManager
    {
        /// <summary>
        /// The step currently set up. It is null when no task is active, when the task ID has no
        /// entry in scriptDic, when step has run past the end of the list, or after a submit clears
        /// it. Logic(), OnGUI() and CheckOnGUI() all branch on it.
        /// </summary>
        static TutorialScript curScript = null;
        /// <summary>
        /// Set by CheckOnGUI's button case when a GUI press begins, so a later release can be
        /// recognised as ending that press. It is cleared by the popup and multi-touch guards and
        /// on every newly set-up step.
        /// </summary>
        static bool isMouseDown = false;
        /// <summary>
        /// True while the current press started inside curScript.rect. Logic's Click and CityClick
        /// cases and CheckOnGUI's button case both use it. A step completes only when the press
        /// both started and ended inside the target, so dragging onto the target from outside does
        /// not count.
        /// </summary>
        static bool isMouseGoodDown = false;
        /// <summary>
        /// Pointer image drawn to the left of a target. It is loaded on the first OnGUI() call that
        /// has a step and is then reused.
        /// </summary>
        private static Texture texture = null;
        /// <summary>
        /// Pointer image drawn to the right of targets whose x is below 80. It is loaded lazily in
        /// the same way as texture.
        /// </summary>
        private static Texture textureR = null;

        /// <summary>
        /// A single instance, created in the static constructor. Each wait restarts it with Reset()
        /// then Start(). When Logic() sees timer.Logic() return true while it is started, the
        /// player is sent back to login.
        /// </summary>
        static Timer timer = null;

        /// <summary>
        /// Serial number of the most recent My_NewerTaskSubmit command. gameData_OnSendCmdReturn
        /// compares it with each reply, so replies to other commands are ignored. Only the latest
        /// value is kept.
        /// </summary>
        static string serialno;

        #region static
        /// <summary>
        /// Set whenever TaskID takes a new value. Logic() rebuilds curScript only when this flag or
        /// stepChanged is set, so a step's setup (popup, timer start) runs once per change and not
        /// every frame.
        /// </summary>
        private static bool IDChanged = false;
        /// <summary>
        /// Backing field for TaskID. Zero means no tutorial task. Logic() and CheckOnGUI() both
        /// return true at once for zero, so input is not restricted.
        /// </summary>
        private static int _taskID;
        /// <summary>
        /// Assigning the same ID again is a no-op. This matters because Logic() writes TaskID from
        /// user data every frame; without the equality check the step would reset to 0
        /// continuously. A real change also forces step back to 0, which in turn raises
        /// stepChanged.
        /// </summary>
        private static int TaskID
        {
            set
            {
                if (_taskID != value)
                {
                    _taskID = value;
                    IDChanged = true;
                    // This goes through the step setter, so stepChanged is raised only if step was
                    // not already 0. IDChanged alone is still enough to make Logic() rebuild the
                    // step.
                    step = 0;
                }
            }
            get
            {
                return _taskID;
            }
        }

        /// <summary>
        /// Raised by any change to step. It stays raised until Logic() actually rebuilds curScript,
        /// which only happens in the City or BattleField scene, so a change made elsewhere is
        /// applied on the first frame back in one of those scenes.
        /// </summary>
        private static bool stepChanged = false;
        private static int _step = 0;
        /// <summary>
        /// Index into scriptDic[TaskID]. It can run past the end of the list, and Logic() then sets
        /// curScript to null. Logic(), CheckOnGUI() and OnUIReturn increment it, and each increment
        /// is picked up on a later Logic() call through stepChanged.
        /// </summary>
        private static int step
        {
            set
            {
                if (_step != value)
                {
                    _step = value;
                    stepChanged = true;
                }
            }
            get
            {
                return _step;
            }
        }

        /// <summary>
        /// Maps each task ID to its ordered steps. Step types are desc (popup), toNormal, custom,
        /// the wait types, scene clicks (CityClick), GUI-space clicks (GUIClick, button) and end.
        /// The 91xxx, 92xxx and 93xxx ranges use the same sequences and rectangles. They differ in
        /// description arguments, and 92017 and 93017 add a toNormal after end. A task ID missing
        /// from this table makes Logic() leave curScript null, so nothing is drawn, Logic() returns
        /// false and CheckOnGUI() returns false.
        /// </summary>
        static Dictionary<int, TutorialScript[]> scriptDic = new Dictionary<int, TutorialScript[]>()
        {
            #region new
            {91001, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910011),
                    TutorialScript.CreateDesc(910012),
                    TutorialScript.CreateCityClick(new Rect(40,155,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91002, new TutorialScript[]{
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910021),
                    TutorialScript.CreateCityClick(new Rect(130,200,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91003, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910031),
                    TutorialScript.CreateDesc(910032),
                    TutorialScript.CreateCityClick(new Rect(40,140,55,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateEnd()
                }
            },
            {91004, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910041),
                    TutorialScript.CreateCityClick(new Rect(130,170,55,55), TutorialScript.Anchor.LT),
                    TutorialScript.CreateEnd()
                }
            },
            {91005, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910051),
                    TutorialScript.CreateCityClick(new Rect(215,240,60,60), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91006, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910061),
                    TutorialScript.CreateCityClick(new Rect(305,195,60,60), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91007, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910071),
                    TutorialScript.CreateCityClick(new Rect(150,95,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91008, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910081),
                    TutorialScript.CreateCityClick(new Rect(240,135,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91009, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910091),
                    TutorialScript.CreateCityClick(new Rect(150,75,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,120,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(280,273,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91010, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910101),
                    TutorialScript.CreateCityClick(new Rect(60,135,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91011, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910111),
                    TutorialScript.CreateCityClick(new Rect(60,120,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateWaitHeroShopBoxComplete(),
                    TutorialScript.CreateGUIClick(new Rect(290,146,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateWaitHeroShopUIComplete(),
                    TutorialScript.CreateBtn(new Rect(10,246,118,24), TutorialScript.Anchor.LVC),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,285,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {91012, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910121),
                    TutorialScript.CreateCityClick(new Rect(239,227,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {91013, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910131),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,256,180,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateDesc(910132),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(98,192,20,20), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {91014, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateCustom(),
                    TutorialScript.CreateDesc(910141),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(205,65,33,33), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {91015, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910151),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,120,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(9,60,78,24), TutorialScript.Anchor.LVC),
                    TutorialScript.CreateBtn(new Rect(305,28,168,40), TutorialScript.Anchor.RVC),
                    TutorialScript.CreateBtn(new Rect(225,287,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(308,30,164,35), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(309,287,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateEnd()
                }
            },
            {91016, new TutorialScript[]
                {
                    TutorialScript.CreateDesc(910161),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,256,180,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(353,135,33,33), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {91017, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(910171),
                    TutorialScript.CreateCityClick(new Rect(210,75,80,80), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,80,85,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(197,232,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            #endregion
            #region old
            {92001, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920011),
                    TutorialScript.CreateDesc(920012),
                    TutorialScript.CreateCityClick(new Rect(40,155,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92002, new TutorialScript[]{
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920021),
                    TutorialScript.CreateCityClick(new Rect(130,200,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92003, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920031),
                    TutorialScript.CreateDesc(920032),
                    TutorialScript.CreateCityClick(new Rect(40,140,55,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateEnd()
                }
            },
            {92004, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920041),
                    TutorialScript.CreateCityClick(new Rect(130,170,55,55), TutorialScript.Anchor.LT),
                    TutorialScript.CreateEnd()
                }
            },
            {92005, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920051),
                    TutorialScript.CreateCityClick(new Rect(215,240,60,60), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92006, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920061),
                    TutorialScript.CreateCityClick(new Rect(305,195,60,60), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92007, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920071),
                    TutorialScript.CreateCityClick(new Rect(150,95,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92008, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920081),
                    TutorialScript.CreateCityClick(new Rect(240,135,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92009, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920091),
                    TutorialScript.CreateCityClick(new Rect(150,75,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,120,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(280,273,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92010, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920101),
                    TutorialScript.CreateCityClick(new Rect(60,135,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92011, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920111),
                    TutorialScript.CreateCityClick(new Rect(60,120,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateWaitHeroShopBoxComplete(),
                    TutorialScript.CreateGUIClick(new Rect(290,146,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateWaitHeroShopUIComplete(),
                    TutorialScript.CreateBtn(new Rect(10,246,118,24), TutorialScript.Anchor.LVC),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,285,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {92012, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920121),
                    TutorialScript.CreateCityClick(new Rect(239,227,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {92013, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920131),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,256,180,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateDesc(920132),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(98,192,20,20), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {92014, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateCustom(),
                    TutorialScript.CreateDesc(920141),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(205,65,33,33), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {92015, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920151),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,120,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(9,60,78,24), TutorialScript.Anchor.LVC),
                    TutorialScript.CreateBtn(new Rect(305,28,168,40), TutorialScript.Anchor.RVC),
                    TutorialScript.CreateBtn(new Rect(225,287,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(308,30,164,35), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(309,287,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateEnd()
                }
            },
            {92016, new TutorialScript[]
                {
                    TutorialScript.CreateDesc(920161),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,256,180,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(353,135,33,33), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {92017, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(920171),
                    TutorialScript.CreateCityClick(new Rect(210,75,80,80), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,80,85,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(197,232,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd(),
                    TutorialScript.CreateToNormal()
                }
            },
            #endregion
            #region newer
            {93001, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930011),
                    TutorialScript.CreateDesc(930012),
                    TutorialScript.CreateCityClick(new Rect(40,155,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93002, new TutorialScript[]{
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930021),
                    TutorialScript.CreateCityClick(new Rect(130,200,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93003, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930031),
                    TutorialScript.CreateDesc(930032),
                    TutorialScript.CreateCityClick(new Rect(40,140,55,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateEnd()
                }
            },
            {93004, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930041),
                    TutorialScript.CreateCityClick(new Rect(130,170,55,55), TutorialScript.Anchor.LT),
                    TutorialScript.CreateEnd()
                }
            },
            {93005, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930051),
                    TutorialScript.CreateCityClick(new Rect(215,240,60,60), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93006, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930061),
                    TutorialScript.CreateCityClick(new Rect(305,195,60,60), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93007, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930071),
                    TutorialScript.CreateCityClick(new Rect(150,95,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93008, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930081),
                    TutorialScript.CreateCityClick(new Rect(240,135,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93009, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930091),
                    TutorialScript.CreateCityClick(new Rect(150,75,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,120,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(280,273,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93010, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930101),
                    TutorialScript.CreateCityClick(new Rect(60,135,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93011, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930111),
                    TutorialScript.CreateCityClick(new Rect(60,120,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateWaitHeroShopBoxComplete(),
                    TutorialScript.CreateGUIClick(new Rect(290,146,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateWaitHeroShopUIComplete(),
                    TutorialScript.CreateBtn(new Rect(10,246,118,24), TutorialScript.Anchor.LVC),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,285,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {93012, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930121),
                    TutorialScript.CreateCityClick(new Rect(239,227,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,8,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(278,232,78,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd()
                }
            },
            {93013, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930131),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,256,180,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateDesc(930132),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(98,192,20,20), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {93014, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateCustom(),
                    TutorialScript.CreateDesc(930141),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(205,65,33,33), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {93015, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930151),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateGUIClick(new Rect(290,120,180,40), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(9,60,78,24), TutorialScript.Anchor.LVC),
                    TutorialScript.CreateBtn(new Rect(305,28,168,40), TutorialScript.Anchor.RVC),
                    TutorialScript.CreateBtn(new Rect(225,287,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(308,30,164,35), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(309,287,78,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateEnd()
                }
            },
            {93016, new TutorialScript[]
                {
                    TutorialScript.CreateDesc(930161),
                    TutorialScript.CreateCityClick(new Rect(240,220,50,50), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,256,180,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateWaitMonsterMapUIMapShow(),
                    TutorialScript.CreateGUIClick(new Rect(353,135,33,33), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateBtn(new Rect(285,269,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitMonsterMapUIMsgShow(),
                    TutorialScript.CreateBtn(new Rect(169,187,60,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateWaitWarEnd(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateWaitTaskFinsh(),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateBtn(new Rect(392,287,80,24), TutorialScript.Anchor.RB),
                    TutorialScript.CreateEnd()
                }
            },
            {93017, new TutorialScript[]
                {
                    TutorialScript.CreateToNormal(),
                    TutorialScript.CreateDesc(930171),
                    TutorialScript.CreateCityClick(new Rect(210,75,80,80), TutorialScript.Anchor.LT),
                    TutorialScript.CreateBtn(new Rect(290,80,85,26), TutorialScript.Anchor.RT),
                    TutorialScript.CreateBtn(new Rect(197,232,76,24), TutorialScript.Anchor.HVC),
                    TutorialScript.CreateEnd(),
                    TutorialScript.CreateToNormal()
                }
            },
            #endregion
        };

        static GUIStyle bgStyle = new GUIStyle();
        #endregion

        /// <summary>
        /// Runs once, before the class is first used. This is why the timer is never null after
        /// construction and the reset event is subscribed exactly once.
        /// </summary>
        static TutorialManager()
        {
            bgStyle.normal.background = (Texture2D)Resources.Load("tutorial/bg1");
            // A 10-pixel border on each side keeps the background's corners from being stretched
            // when the style is drawn at other sizes.
            bgStyle.border = new RectOffset(10, 10, 10, 10);
            // The same instance is reused for the life of the process. Every wait path calls
            // Reset() before Start(), so a wait never inherits time left over from an earlier one.
            timer = new Timer(15 * 1000, 1);

            Game.OnRestStaticValue += new GlobalEventHandler(Game_OnRestStaticValue);
        }

        /// <summary>
        /// Handler for the game-wide static reset. It clears the tutorial so that, after the reset,
        /// the task is re-read from fresh user data.
        /// </summary>
        private static void Game_OnRestStaticValue()
        {
            Init();
        }

        /// <summary>
        /// step is cleared before TaskID. If TaskID then changes, its setter sets step to 0 again,
        /// and either way both change flags are raised so the next Logic() re-reads the step.
        /// </summary>
        public static void Init()
        {
            step = 0;
            TaskID = 0;
            // Clearing curScript stops OnGUI() from drawing the pointer at once, without waiting
            // for the next Logic() call.
            curScript = null;
        }

        /// <summary>
        /// Called once per frame. It returns true when the tutorial imposes no limit (no valid
        /// data, task 0, a message box open), when a description popup has just been added, or when
        /// a scene touch is on the highlighted rectangle. It returns false in the other cases,
        /// including while no step is set up.
        /// </summary>
        public static bool Logic()
        {
            // With no valid game data, TaskID is set to 0. This raises IDChanged if it held a
            // task, so the step is rebuilt once data returns.
            if (!Data.GameData.Valid || Data.GameData.gameData.userData == null)
            {
                TaskID = 0;
                curScript = null;
                return true;
            }
            // Written every frame. The setter ignores an unchanged value, so only a new task from
            // the server resets progress.
            TaskID = Data.GameData.gameData.userData.CurNewerTask;
            if (TaskID == 0)
            {
                curScript = null;
                return true;
            }
            // timer.Logic() is consulted only while the timer is started. The timer is stopped
            // before the message box is shown, and the callback moves to the login scene whatever
            // button is pressed.
            if (timer != null && timer.started && timer.Logic())
            {
                timer.Stop();
                MessageBox.Show("You have been disconnected from the server.", null, new MessageBox.Callback(e =>
                {
                    Game.game.ChangeScene(new Scene.Login.LoginScene(), null);
                }), new string[] { "OK" });
            }

            // Stays false unless a case below sets it. Frames with no step change and no curScript
            // therefore return false.
            bool result = false;
            if (IDChanged || stepChanged)
            {
                // If the task is already reported finished when its first step would be set up,
                // the steps are skipped and the submit is sent at once. This check runs in any
                // scene, unlike the branch below.
                if (step == 0 && Data.GameData.gameData.userData.NewerTaskStatus == Data.Classes.TaskData.StatusType.Finsh)
                {
                    // A subscription is added per submit. The handler removes it again when the
                    // reply with the matching serial number arrives.
                    Data.GameData.gameData.OnSendCmdReturn += new GameEventHandler(gameData_OnSendCmdReturn);
                    serialno = Data.GameData.gameData.SendCmd(GameCmd.My_NewerTaskSubmit, false);
                    // Clearing both flags and curScript keeps this branch from repeating. Nothing
                    // is rebuilt until TaskID or step changes again, and CheckOnGUI() blocks the
                    // GUI in the meantime.
                    IDChanged = false;
                    stepChanged = false;
                    curScript = null;
                    // If no reply with code "0" stops the timer before it reports expiry, the
                    // disconnection message appears.
                    timer.Reset();
                    timer.Start();
                }
                else if (Game.game != null && Game.game.scene != null && (Game.game.scene.SceneName.Equals("City") || (Game.game.scene.SceneName.Equals("BattleField"))))
                {
                    IDChanged = false;
                    stepChanged = false;
                    curScript = null;

                    TutorialScript[] scriptlist = null;
                    // An ID missing from scriptDic leaves curScript null, and result stays false.
                    if (scriptDic.TryGetValue(TaskID, out scriptlist))
                    {
                        // A step past the end yields null. For example, 91001 has 7 entries, so
                        // after end at index 6 moves step to 7, curScript becomes null and the
                        // tutorial waits for the next task ID.
                        curScript = scriptlist.Length > step ? scriptlist[step] : null;
                        if (curScript == null)
                        {
                            result = false;
                        }
                        else
                        {
                            // Touch state from the previous step is dropped. Otherwise a press
                            // that began on the old target could complete the new step.
                            isMouseDown = false;
                            isMouseGoodDown = false;

                            switch (curScript.type)
                            {
                                // The popup advances step through OnUIReturn when confirmed.
                                // Returning true lets the touch that opened it reach the popup.
                                case TutorialScript.ScriptType.desc:
                                    // The popup receives curScript and OnUIReturn. The step stays
                                    // desc until the popup reports OK.
                                    Game.game.popupManager.AddPopup(new TutorialUI(curScript, new UIResult.Callback(OnUIReturn)));
                                    result = true;
                                    break;
                                // Advances on the same frame. Because step++ raises stepChanged,
                                // the following step is set up on the next frame, not in this
                                // call.
                                case TutorialScript.ScriptType.toNormal:
                                    result = false;
                                    // ToNormal() is called only in the City scene. In BattleField
                                    // the step is still advanced, with no other effect.
                                    if (Game.game.scene is Scene.City.CityScene)
                                    {
                                        (Game.game.scene as Scene.City.CityScene).ToNormal();
                                    }
                                    step++;
                                    break;
                                // MonsterMapUI2 is added only if none is already open, so a re-run
                                // of this step does not stack a second map. It then advances on
                                // the same frame, as toNormal does.
                                case TutorialScript.ScriptType.custom:
                                    result = false;
                                    if (!Game.game.popupManager.popupWindows.Any(item => item is MonsterMapUI2))
                                    {
                                        Game.game.popupManager.AddPopup(new MonsterMapUI2());
                                    }
                                    step++;
                                    break;
                                // The five types that restart the timer here are waitTaskFinsh,
                                // end, waitMonsterMapUIMsgShow, waitHeroShopBoxComplete and
                                // waitHeroShopUIComplete. If the condition polled below is not met
                                // before expiry, the disconnection message appears. waitWarEnd and
                                // waitMonsterMapUIMapShow are not listed and run without the
                                // timer.
                                case TutorialScript.ScriptType.waitTaskFinsh:
                                    result = false;
                                    timer.Reset();
                                    timer.Start();
                                    break;
                                case TutorialScript.ScriptType.end:
                                    result = false;
                                    timer.Reset();
                                    timer.Start();
                                    break;
                                case TutorialScript.ScriptType.waitMonsterMapUIMsgShow:
                                    result = false;
                                    timer.Reset();
                                    timer.Start();
                                    break;
                                case TutorialScript.ScriptType.waitHeroShopBoxComplete:
                                    result = false;
                                    timer.Reset();
                                    timer.Start();
                                    break;
                                case TutorialScript.ScriptType.waitHeroShopUIComplete:
                                    result = false;
                                    timer.Reset();
                                    timer.Start();
                                    break;
                                default:
                                    result = false;
                                    break;
                            }
                        }
                    }
                }
            }
            // This section runs every frame while a step is set up, including the frame on which
            // it was set up. Guards come first, then the condition or touch check for the step
            // type.
            if (curScript != null)
            {
                #region popup
                // While any message box is open, Logic() returns true before any step check. Wait
                // conditions are not polled, and the box can take input.
                if (Game.game.popupManager.popupWindows.Any(w => w is MessageBox))
                {
                    return true;
                }
                // While any popup is opening or closing, input is blocked and press tracking is
                // dropped. A touch that overlaps a popup animation therefore never completes a
                // click step.
                if (Game.game.popupManager.popupWindows.Any(w => w.IsClosingOrClosed || w.IsShowing))
                {
                    isMouseDown = false;
                    isMouseGoodDown = false;
                    return false;
                }
                // More than one touch, or Touch.IsNormal being false, blocks input and clears
                // press tracking. A pinch or similar gesture cannot complete a click.
                if (Input.touchCount > 1 || !Touch.IsNormal)
                {
                    isMouseDown = false;
                    isMouseGoodDown = false;
                    return false;
                }
                #endregion

                switch (curScript.type)
                {
                    case TutorialScript.ScriptType.end:
                        result = false;
                        // Submits only once the server reports the task finished. step++ moves
                        // past end, so the submit is sent once; the following frame finds null or,
                        // for the 920xx/930xx task 17 lists, a trailing toNormal.
                        if (Data.GameData.gameData.userData.NewerTaskStatus == Data.Classes.TaskData.StatusType.Finsh)
                        {
                            // Each submit adds one handler. The matching reply removes it, and the
                            // timer restarted just below is stopped only by a reply with code "0".
                            Data.GameData.gameData.OnSendCmdReturn += new GameEventHandler(gameData_OnSendCmdReturn);
                            serialno = Data.GameData.gameData.SendCmd(GameCmd.My_NewerTaskSubmit, false);
                            step++;
                            timer.Reset();
                            timer.Start();
                        }
                        break;
                    case TutorialScript.ScriptType.waitTaskFinsh:
                        result = false;
                        // Once the task is reported finished, the timer is stopped and the
                        // following step is set up next frame. The status is checked every frame
                        // until then.
                        if (Data.GameData.gameData.userData.NewerTaskStatus == Data.Classes.TaskData.StatusType.Finsh)
                        {
                            step++;
                            timer.Stop();
                        }
                        break;
                    case TutorialScript.ScriptType.waitWarEnd:
                        result = false;
                        // BattleFieldScene.complete is polled each frame with no timer. The step
                        // waits for as long as the flag stays false.
                        if (Scene.War.BattleFieldScene.complete)
                        {
                            step++;
                        }
                        break;
                    case TutorialScript.ScriptType.waitHeroShopBoxComplete:
                        result = false;
                        // Stopping the timer here ends the wait that was started when this step
                        // was set up.
                        if (HeroShopBox.complete)
                        {
                            step++;
                            timer.Stop();
                        }
                        break;
                    case TutorialScript.ScriptType.waitHeroShopUIComplete:
                        result = false;
                        if (HeroShopUI.complete)
                        {
                            step++;
                            timer.Stop();
                        }
                        break;
                    case TutorialScript.ScriptType.waitMonsterMapUIMsgShow:
                        result = false;
                        // This stops the timer that was started when the step was set up, once
                        // MonsterMapUI2 reports its message shown.
                        if (MonsterMapUI2.msgShow)
                        {
                            step++;
                            timer.Stop();
                        }
                        break;
                    case TutorialScript.ScriptType.waitMonsterMapUIMapShow:
                        result = false;
                        // This is polled each frame with no timer, so the step waits for as long
                        // as the map flag stays false.
                        if (MonsterMapUI2.mapShow)
                        {
                            step++;
                        }
                        break;
                    // The rect is compared with Touch.position directly, unlike the button case in
                    // CheckOnGUI(), which converts to GUI coordinates. For example, with rect
                    // (40,155,50,50), a press at (60,175) lies inside x 40–90 and y 155–205. It
                    // marks a good press, returns true while held, and on a click release inside,
                    // returns true and advances.
                    case TutorialScript.ScriptType.Click:
                    case TutorialScript.ScriptType.CityClick:
                        result = false;
                        if (Touch.IsDown)
                        {
                            if (curScript.rect.Contains(Touch.position))
                            {
                                isMouseGoodDown = true;
                            }
                        }
                        if (Touch.IsDownOrHold)
                        {
                            // While the finger is down or held, the touch passes through only if
                            // it began inside the target. This lets the scene see the whole press
                            // that it will later treat as a click.
                            result = isMouseGoodDown;
                        }
                        else
                        {
                            if (isMouseGoodDown && Touch.IsClick)
                            {
                                if (curScript.rect.Contains(Touch.position))
                                {
                                    result = true;
                                    step++;
                                }
                            }
                            // Any release ends the press, whether or not it counted. The next
                            // attempt must begin with a new press inside the rect.
                            isMouseGoodDown = false;
                        }
                        break;
                    // These steps are completed in CheckOnGUI(). Returning false here keeps scene
                    // touches from reaching anything while the player is meant to tap a GUI
                    // element.
                    case TutorialScript.ScriptType.GUIClick:
                    case TutorialScript.ScriptType.button:
                        result = false;
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Replies to other commands are skipped by the serial-number check. A new delegate built
        /// from the same static method compares equal to the one added, so the removal works. Any
        /// code other than "0" leaves the timer running toward the disconnection message.
        /// </summary>
        private static void gameData_OnSendCmdReturn(GameEventArgs e)
        {
            if (e.serialNo == serialno)
            {
                Data.GameData.gameData.OnSendCmdReturn -= new GameEventHandler(gameData_OnSendCmdReturn);
                if (e.code == "0")
                {
                    timer.Stop();
                }
            }
        }

        /// <summary>
        /// Draws nothing unless a step is set up. Only the four click-type steps get a pointer.
        /// </summary>
        public static void OnGUI()
        {
            if (curScript != null)
            {
                if (texture == null)
                {
                    texture = (Texture)Resources.Load("GUI/zhishi", typeof(Texture));
                }
                if (textureR == null)
                {
                    textureR = (Texture)Resources.Load("GUI/zhishi2", typeof(Texture));
                }
                switch (curScript.type)
                {
                    case TutorialScript.ScriptType.Click:
                    case TutorialScript.ScriptType.GUIClick:
                    case TutorialScript.ScriptType.button:
                    case TutorialScript.ScriptType.CityClick:
                        // Targets near the left edge get the right-hand image beside their right
                        // side. Others get the left-hand image before their left side.
                        // |sin(2t)|·30 moves the pointer 0–30 units away and back about every 1.57
                        // seconds.
                        if (curScript.rect.x < 80)
                        {
                            float offset = Mathf.Abs(Mathf.Sin(Time.time * 2)) * 30;
                            // For rect (40,155,50,50), the pointer's x runs from 92 to 122 and its
                            // y is 155+25−26 = 154. The 74×53 image is centred vertically on the
                            // target.
                            GUI2X.DrawTexture(new Rect(curScript.rect.x + curScript.rect.width + 2 + offset, curScript.rect.y + curScript.rect.height / 2 - 26, 74, 53), textureR);
                        }
                        else
                        {
                            float offset = -Mathf.Abs(Mathf.Sin(Time.time * 2)) * 30;
                            // For rect (290,8,180,40), the pointer's x runs from 212 down to 182
                            // and its y is 8+20−26 = 2, so the image sits to the left of the
                            // target.
                            GUI2X.DrawTexture(new Rect(curScript.rect.x - 74 - 4 + offset, curScript.rect.y + curScript.rect.height / 2 - 26, 74, 53), texture);
                        }
                        break;
                }
            }
        }
        #region OnGUI
        /// <summary>
        /// Called for GUI input. It returns true when GUI input may proceed: task 0, a message box
        /// open, a description step, or a touch on the GUIClick or button target. With a task
        /// active but no step set up, the GUI is blocked.
        /// </summary>
        public static bool CheckOnGUI()
        {
            if (TaskID == 0)
            {
                return true;
            }
            if (Game.game.popupManager.popupWindows.Any(w => w is MessageBox))
            {
                return true;
            }
            // With an active task but no step, for example while waiting for a submit reply or
            // past the end of a list, all GUI input is blocked.
            if (curScript == null)
            {
                return false;
            }
            if (Game.game.popupManager.popupWindows.Any(w => w.IsClosingOrClosed || w.IsShowing))
            {
                isMouseDown = false;
                isMouseGoodDown = false;
                return false;
            }
            // This uses GUITouch rather than Touch, so GUI input is guarded separately from the
            // scene checks in Logic().
            if (Input.touchCount > 1 || !GUITouch.IsNormal)
            {
                isMouseDown = false;
                isMouseGoodDown = false;
                return false;
            }

            switch (curScript.type)
            {
                // Description popups need GUI input, so it is let through for as long as a desc
                // step is current.
                case TutorialScript.ScriptType.desc:
                    return true;
                case TutorialScript.ScriptType.GUIClick:
                    bool isNoPinchResult = GUITouch.IsNormal;
                    // The rect is passed unchanged to GUITouch.IsGUIRectClick. True is returned,
                    // and the step advanced, only on the frame the click lands. Every other frame
                    // returns false.
                    if (GUITouch.IsGUIRectClick(curScript.rect))
                    {

                        step++;
                        isNoPinchResult = true;
                    }
                    else
                    {
                        isNoPinchResult = false;
                    }
                    return isNoPinchResult;
                case TutorialScript.ScriptType.button:
                    // This start value is returned only when no press starts, continues or ends
                    // this frame. The guard above has just required GUITouch.IsNormal to be true.
                    bool buttonResult = GUITouch.IsNormal;
                    if (GUITouch.IsDown)
                    {
                        isMouseDown = true;
                        // Touch positions are converted to GUI coordinates before testing. For
                        // rect (278,232,78,24), a GUI point (300,240) lies within x 278–356 and y
                        // 232–256, so the press counts.
                        if (curScript.rect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            isMouseGoodDown = true;
                            buttonResult = true;
                        }
                        else
                        {
                            isMouseGoodDown = false;
                            buttonResult = false;
                        }
                    }
                    if (GUITouch.IsDownOrHold)
                    {
                        buttonResult = isMouseGoodDown;
                    }
                    else
                    {
                        // A release counts only after a press this step has seen. Pressing inside,
                        // holding, and releasing inside the rect advances the step. Releasing
                        // outside, or after a press that began outside, returns false.
                        if (isMouseDown)
                        {
                            isMouseDown = false;
                            if (isMouseGoodDown && curScript.rect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                            {
                                step++;
                                buttonResult = true;
                            }
                            else
                            {
                                buttonResult = false;
                            }
                            isMouseGoodDown = false;
                        }
                    }
                    return buttonResult;
                default:
                    // During toNormal, custom, wait, Click and CityClick steps, the GUI is blocked
                    // entirely. Those steps complete through Logic() or on their own.
                    return false;
            }
        }
        #endregion

        /// <summary>
        /// Only an OK from the description popup advances. Any other result leaves the same desc
        /// step active, and since step is unchanged no new popup is added.
        /// </summary>
        private static void OnUIReturn(UIResult r)
        {
            if (r.cmd == UIResult.CMD.OK)
            {
                step++;
            }
        }
    }
}
