/*
 * Shows a full-screen stage map. It asks the server for one stage's demon list and draws each
 * returned demon as an icon at a fixed spot from the static layout table, with a dotted path and a
 * name label, and it lets the player open an attack popup on enabled demons. The chosen stage is
 * the static curStageIndex into GameData.gameData.envData.RoleStageRes: ChangeStage sends
 * Stage_DemonList, and gameData_OnSendCmdReturn fills stageData, the background and the title when
 * the reply with the matching serial arrives. OnWindow redraws from stageData on every GUI pass
 * and, outside the CurNewerTask mode, offers arrows to step between stages. After an attack, a
 * message box lets the player open the battle scene, and the next pass shows a battle report popup
 * built from warData.
 */
using Core;
using Data;
using Data.Classes;
using UnityEngine;
using System.Collections.Generic;
using Scene.War;

namespace MyGUI
{
    public class MonsterMapUI2 : WindowUIEx
    {
        /// <summary>
        /// Screen placement for one demon: pos is the icon center and path holds the centers of the
        /// path dots, both in a 492-pixel-wide layout that OnWindow shifts right by a centering
        /// offset, while y is used as it stands.
        /// </summary>
        private class DemonDisplayData
        {
            public Vector2 pos;
            public Vector2[] path;

            public DemonDisplayData(Vector2 pos, Vector2[] path)
            {
                this.pos = pos;
                this.path = path;
            }
        }

        private const string BTN_CLOSE = "Close";

        /// <summary>
        /// Layout keyed first by stage ID, matched against DemonData.StageID, and then by demon ID,
        /// matched against DemonData.ID; demons the server returns without an entry here are not
        /// drawn at all. The first demon of each stage has an empty path, and in the other entries
        /// the dots lead from near another demon toward this one, e.g. 50151's dots run from
        /// (133,161), beside 50101 at (113,175), up to (203,80), just short of its own (225,50).
        /// </summary>
        private static Dictionary<int, Dictionary<int, DemonDisplayData>> demonDisplayDatas = new Dictionary<int, Dictionary<int, DemonDisplayData>>
        {
            {
                1,
                new Dictionary<int, DemonDisplayData>
                {
                    {
                        50101,
                        new DemonDisplayData(new Vector2(113f, 175f), new Vector2[0])
                    },
                    {
                        50151,
                        new DemonDisplayData(new Vector2(225f, 50f), new Vector2[]
                        {
                            new Vector2(133f, 161f),
                            new Vector2(156f, 141f),
                            new Vector2(172f, 120f),
                            new Vector2(188f, 99f),
                            new Vector2(203f, 80f)
                        })
                    },
                    {
                        50161,
                        new DemonDisplayData(new Vector2(371f, 124f), new Vector2[]
                        {
                            new Vector2(260f, 78f),
                            new Vector2(281f, 94f),
                            new Vector2(307f, 106f),
                            new Vector2(326f, 124f)
                        })
                    }
                }
            },
            {
                2,
                new Dictionary<int, DemonDisplayData>
                {
                    {
                        50201,
                        new DemonDisplayData(new Vector2(76f, 75f), new Vector2[0])
                    },
                    {
                        50202,
                        new DemonDisplayData(new Vector2(121f, 168f), new Vector2[]
                        {
                            new Vector2(65f, 99f),
                            new Vector2(53f, 121f),
                            new Vector2(64f, 142f),
                            new Vector2(76f, 157f),
                            new Vector2(92f, 171f)
                        })
                    },
                    {
                        50203,
                        new DemonDisplayData(new Vector2(268f, 156f), new Vector2[]
                        {
                            new Vector2(147f, 157f),
                            new Vector2(156f, 136f),
                            new Vector2(170f, 116f),
                            new Vector2(196f, 110f),
                            new Vector2(220f, 117f),
                            new Vector2(241f, 131f),
                            new Vector2(247f, 151f)
                        })
                    },
                    {
                        50251,
                        new DemonDisplayData(new Vector2(413f, 166f), new Vector2[]
                        {
                            new Vector2(296f, 156f),
                            new Vector2(321f, 160f),
                            new Vector2(346f, 168f),
                            new Vector2(370f, 172f)
                        })
                    },
                    {
                        50261,
                        new DemonDisplayData(new Vector2(337f, 49f), new Vector2[]
                        {
                            new Vector2(291f, 140f),
                            new Vector2(313f, 131f),
                            new Vector2(329f, 113f),
                            new Vector2(314f, 97f),
                            new Vector2(298f, 80f),
                            new Vector2(291f, 62f)
                        })
                    }
                }
            },
            {
                3,
                new Dictionary<int, DemonDisplayData>
                {
                    {
                        50301,
                        new DemonDisplayData(new Vector2(91f, 37f), new Vector2[0])
                    },
                    {
                        50302,
                        new DemonDisplayData(new Vector2(148f, 107f), new Vector2[]
                        {
                            new Vector2(103f, 54f),
                            new Vector2(112f, 72f),
                            new Vector2(125f, 89f)
                        })
                    },
                    {
                        50303,
                        new DemonDisplayData(new Vector2(249f, 67f), new Vector2[]
                        {
                            new Vector2(172f, 98f),
                            new Vector2(196f, 92f),
                            new Vector2(219f, 78f)
                        })
                    },
                    {
                        50304,
                        new DemonDisplayData(new Vector2(333f, 102f), new Vector2[]
                        {
                            new Vector2(275f, 77f),
                            new Vector2(298f, 85f)
                        })
                    },
                    {
                        50305,
                        new DemonDisplayData(new Vector2(410f, 55f), new Vector2[]
                        {
                            new Vector2(350f, 75f),
                            new Vector2(375f, 55f)
                        })
                    },
                    {
                        50351,
                        new DemonDisplayData(new Vector2(235f, 196f), new Vector2[]
                        {
                            new Vector2(328f, 126f),
                            new Vector2(318f, 145f),
                            new Vector2(305f, 165f),
                            new Vector2(286f, 180f)
                        })
                    },
                    {
                        50361,
                        new DemonDisplayData(new Vector2(387f, 207f), new Vector2[]
                        {
                            new Vector2(410f, 98f),
                            new Vector2(429f, 81f),
                            new Vector2(407f, 120f),
                            new Vector2(406f, 140f),
                            new Vector2(420f, 157f),
                            new Vector2(430f, 178f),
                            new Vector2(422f, 199f)
                        })
                    }
                }
            },
            {
                4,
                new Dictionary<int, DemonDisplayData>
                {
                    {
                        50401,
                        new DemonDisplayData(new Vector2(74f, 57f), new Vector2[0])
                    },
                    {
                        50402,
                        new DemonDisplayData(new Vector2(74f, 149f), new Vector2[]
                        {
                            new Vector2(95f, 75f),
                            new Vector2(102f, 92f),
                            new Vector2(105f, 113f),
                            new Vector2(100f, 134f)
                        })
                    },
                    {
                        50403,
                        new DemonDisplayData(new Vector2(138f, 215f), new Vector2[]
                        {
                            new Vector2(58f, 171f),
                            new Vector2(64f, 188f),
                            new Vector2(78f, 205f),
                            new Vector2(92f, 221f),
                            new Vector2(117f, 227f)
                        })
                    },
                    {
                        50404,
                        new DemonDisplayData(new Vector2(199f, 122f), new Vector2[]
                        {
                            new Vector2(161f, 207f),
                            new Vector2(174f, 189f),
                            new Vector2(180f, 168f),
                            new Vector2(189f, 146f)
                        })
                    },
                    {
                        50405,
                        new DemonDisplayData(new Vector2(289f, 225f), new Vector2[]
                        {
                            new Vector2(220f, 135f),
                            new Vector2(235f, 149f),
                            new Vector2(253f, 161f),
                            new Vector2(269f, 177f),
                            new Vector2(278f, 198f)
                        })
                    },
                    {
                        50406,
                        new DemonDisplayData(new Vector2(321f, 165f), new Vector2[]
                        {
                            new Vector2(299f, 201f),
                            new Vector2(305f, 181f)
                        })
                    },
                    {
                        50407,
                        new DemonDisplayData(new Vector2(390f, 197f), new Vector2[]
                        {
                            new Vector2(345f, 174f),
                            new Vector2(364f, 188f)
                        })
                    },
                    {
                        50408,
                        new DemonDisplayData(new Vector2(332f, 85f), new Vector2[]
                        {
                            new Vector2(338f, 145f),
                            new Vector2(347f, 126f),
                            new Vector2(335f, 106f)
                        })
                    },
                    {
                        50451,
                        new DemonDisplayData(new Vector2(412f, 140f), new Vector2[]
                        {
                            new Vector2(416f, 195f),
                            new Vector2(430f, 176f)
                        })
                    },
                    {
                        50461,
                        new DemonDisplayData(new Vector2(416f, 36f), new Vector2[]
                        {
                            new Vector2(355f, 78f),
                            new Vector2(377f, 77f),
                            new Vector2(400f, 71f)
                        })
                    }
                }
            },
            {
                5,
                new Dictionary<int, DemonDisplayData>
                {
                    {
                        50501,
                        new DemonDisplayData(new Vector2(224f, 30f), new Vector2[0])
                    },
                    {
                        50502,
                        new DemonDisplayData(new Vector2(123f, 43f), new Vector2[]
                        {
                            new Vector2(193f, 31f),
                            new Vector2(169f, 34f),
                            new Vector2(146f, 36f)
                        })
                    },
                    {
                        50503,
                        new DemonDisplayData(new Vector2(179f, 84f), new Vector2[]
                        {
                            new Vector2(142f, 61f),
                            new Vector2(163f, 70f)
                        })
                    },
                    {
                        50504,
                        new DemonDisplayData(new Vector2(142f, 130f), new Vector2[]
                        {
                            new Vector2(181f, 103f),
                            new Vector2(164f, 115f)
                        })
                    },
                    {
                        50505,
                        new DemonDisplayData(new Vector2(82f, 115f), new Vector2[]
                        {
                            new Vector2(122f, 132f),
                            new Vector2(105f, 122f)
                        })
                    },
                    {
                        50506,
                        new DemonDisplayData(new Vector2(146f, 209f), new Vector2[]
                        {
                            new Vector2(100f, 140f),
                            new Vector2(110f, 155f),
                            new Vector2(120f, 167f),
                            new Vector2(137f, 184f)
                        })
                    },
                    {
                        50507,
                        new DemonDisplayData(new Vector2(301f, 219f), new Vector2[]
                        {
                            new Vector2(172f, 225f),
                            new Vector2(193f, 229f),
                            new Vector2(216f, 229f),
                            new Vector2(231f, 211f),
                            new Vector2(254f, 200f),
                            new Vector2(275f, 207f)
                        })
                    },
                    {
                        50508,
                        new DemonDisplayData(new Vector2(329f, 159f), new Vector2[]
                        {
                            new Vector2(323f, 209f),
                            new Vector2(336f, 195f),
                            new Vector2(337f, 176f)
                        })
                    },
                    {
                        50509,
                        new DemonDisplayData(new Vector2(347f, 73f), new Vector2[]
                        {
                            new Vector2(320f, 139f),
                            new Vector2(313f, 120f),
                            new Vector2(317f, 100f),
                            new Vector2(327f, 82f)
                        })
                    },
                    {
                        50510,
                        new DemonDisplayData(new Vector2(409f, 140f), new Vector2[]
                        {
                            new Vector2(367f, 83f),
                            new Vector2(383f, 95f),
                            new Vector2(395f, 110f)
                        })
                    },
                    {
                        50551,
                        new DemonDisplayData(new Vector2(68f, 160f), new Vector2[]
                        {
                            new Vector2(59f, 130f)
                        })
                    },
                    {
                        50561,
                        new DemonDisplayData(new Vector2(410f, 203f), new Vector2[]
                        {
                            new Vector2(391f, 157f),
                            new Vector2(389f, 177f)
                        })
                    }
                }
            },
            {
                6,
                new Dictionary<int, DemonDisplayData>
                {
                    {
                        50601,
                        new DemonDisplayData(new Vector2(405f, 35f), new Vector2[0])
                    },
                    {
                        50602,
                        new DemonDisplayData(new Vector2(408f, 79f), new Vector2[]
                        {
                            new Vector2(424f, 59f)
                        })
                    },
                    {
                        50603,
                        new DemonDisplayData(new Vector2(342f, 62f), new Vector2[]
                        {
                            new Vector2(388f, 72f),
                            new Vector2(367f, 72f)
                        })
                    },
                    {
                        50604,
                        new DemonDisplayData(new Vector2(278f, 34f), new Vector2[]
                        {
                            new Vector2(319f, 47f),
                            new Vector2(300f, 36f)
                        })
                    },
                    {
                        50605,
                        new DemonDisplayData(new Vector2(246f, 90f), new Vector2[]
                        {
                            new Vector2(261f, 45f),
                            new Vector2(251f, 63f)
                        })
                    },
                    {
                        50606,
                        new DemonDisplayData(new Vector2(177f, 78f), new Vector2[]
                        {
                            new Vector2(220f, 89f),
                            new Vector2(198f, 90f)
                        })
                    },
                    {
                        50607,
                        new DemonDisplayData(new Vector2(85f, 88f), new Vector2[]
                        {
                            new Vector2(152f, 85f),
                            new Vector2(131f, 91f),
                            new Vector2(107f, 92f)
                        })
                    },
                    {
                        50608,
                        new DemonDisplayData(new Vector2(269f, 161f), new Vector2[]
                        {
                            new Vector2(247f, 109f),
                            new Vector2(259f, 125f),
                            new Vector2(273f, 138f)
                        })
                    },
                    {
                        50609,
                        new DemonDisplayData(new Vector2(195f, 145f), new Vector2[]
                        {
                            new Vector2(245f, 159f),
                            new Vector2(225f, 159f)
                        })
                    },
                    {
                        50610,
                        new DemonDisplayData(new Vector2(139f, 192f), new Vector2[]
                        {
                            new Vector2(173f, 146f),
                            new Vector2(152f, 145f),
                            new Vector2(131f, 151f),
                            new Vector2(127f, 169f)
                        })
                    },
                    {
                        50611,
                        new DemonDisplayData(new Vector2(75f, 180f), new Vector2[]
                        {
                            new Vector2(113f, 199f),
                            new Vector2(91f, 194f)
                        })
                    },
                    {
                        50612,
                        new DemonDisplayData(new Vector2(326f, 182f), new Vector2[]
                        {
                            new Vector2(293f, 163f),
                            new Vector2(309f, 175f)
                        })
                    },
                    {
                        50613,
                        new DemonDisplayData(new Vector2(400f, 160f), new Vector2[]
                        {
                            new Vector2(357f, 180f),
                            new Vector2(375f, 170f)
                        })
                    },
                    {
                        50651,
                        new DemonDisplayData(new Vector2(243f, 217f), new Vector2[]
                        {
                            new Vector2(268f, 181f),
                            new Vector2(265f, 197f)
                        })
                    },
                    {
                        50661,
                        new DemonDisplayData(new Vector2(380f, 222f), new Vector2[]
                        {
                            new Vector2(415f, 180f),
                            new Vector2(400f, 195f)
                        })
                    }
                }
            }
        };

        /// <summary>
        /// Serial of the latest Stage_DemonList request; replies carrying any other serial are
        /// ignored by the handler.
        /// </summary>
        private string serialNo;
        /// <summary>
        /// Null until the first successful reply; a later request leaves the previous stage's data
        /// in place, and still drawn, until its own reply replaces it.
        /// </summary>
        private StageData stageData;
        /// <summary>
        /// Static, so the last viewed stage survives closing and reopening the window, and the
        /// static reset handler leaves it alone; index 0 is used only while CurNewerTask is
        /// non-zero.
        /// </summary>
        private static int curStageIndex = 0;
        private Texture stageBg;
        private Texture2D nameBg;
        /// <summary>
        /// True while the post-battle message box opened from this map is showing, cleared when one
        /// of its buttons is pressed.
        /// </summary>
        public static bool msgShow = false;
        /// <summary>
        /// Cleared when a stage request is sent and set once its reply has produced stageData;
        /// OnWindow itself draws stageData without checking it.
        /// </summary>
        public static bool mapShow = false;
        /// <summary>
        /// Battle result handed over by the message box callback, waiting for the next OnWindow
        /// pass to turn it into a report popup.
        /// </summary>
        private BattleData warData;
        /// <summary>
        /// Per-window cache keyed by resource path, so the shared default icon is loaded once for
        /// all demons that use it.
        /// </summary>
        private Dictionary<string, Texture2D> demonIconCache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Dot texture drawn at every path point, loaded when the window instance is created.
        /// </summary>
        private Texture2D pathIcon = (Texture2D)Resources.Load("stage/map/path", typeof(Texture2D));


        public MonsterMapUI2()
            : base(new Rect(0f, 0f, (Game.screenWidth), (Game.screenHeight)), string.Empty)
        {
            mono = true;

            nameBg = (Texture2D)Resources.Load("stage/nameBg", typeof(Texture2D));

            // While CurNewerTask is non-zero the map is pinned to stage index 0; otherwise the
            // index is raised to at least 1, so a 0 left over from that mode becomes 1 and any
            // later stage viewed before is kept.
            if (GameData.gameData.userData.CurNewerTask != 0)
            {
                curStageIndex = 0;
            }
            else
            {
                curStageIndex = Mathf.Max(1, curStageIndex);
            }
            // With no stages nothing is requested, stageData stays null and no map, icons or names
            // are drawn.
            if (GameData.gameData.envData.RoleStageRes.Length > 0)
            {
                ChangeStage();
            }
        }

        /// <summary>
        /// Runs once per type, not per window, hooking the game's static reset so msgShow and
        /// mapShow return to false.
        /// </summary>
        static MonsterMapUI2()
        {
            Game.OnRestStaticValue += game_OnRestStaticValue;
        }

        /// <summary>
        /// Only the IDs listed get their own texture under stage/map/&lt;id&gt;; any other ID
        /// shares stage/map/default, so 50451 loads stage/map/50451 while 50402 uses
        /// stage/map/default. Whatever Resources.Load returns, null included, is stored under the
        /// path, so each path is loaded at most once per window.
        /// </summary>
        private Texture2D GetDemonIcon(int id)
        {
            string key = string.Empty;
            switch (id)
            {
            case 50151:
            case 50161:
            case 50251:
            case 50261:
            case 50351:
            case 50361:
            case 50451:
            case 50461:
            case 50551:
            case 50561:
            case 50651:
            case 50661:
                key = "stage/map/" + id;
                break;
            default:
                key = "stage/map/default";
                break;
            }

            Texture2D tex;
            if (!demonIconCache.TryGetValue(key, out tex))
            {
                tex = (Texture2D)Resources.Load(key, typeof(Texture2D));
                demonIconCache.Add(key, tex);
            }

            return tex;
        }

        /// <summary>
        /// Clears only the two public flags; curStageIndex keeps its value across the reset.
        /// </summary>
        private static void game_OnRestStaticValue()
        {
            msgShow = false;
            mapShow = false;
        }

        /// <summary>
        /// Starts loading the stage at curStageIndex: clears mapShow, attaches the reply handler
        /// and sends Stage_DemonList with that stage's ID, keeping the returned serial. The result
        /// arrives later through gameData_OnSendCmdReturn, so callers must set curStageIndex before
        /// calling, and the index is read again when the reply sets the title.
        /// </summary>
        private void ChangeStage()
        {
            mapShow = false;

            Data.GameData.gameData.OnSendCmdReturn += gameData_OnSendCmdReturn;
            serialNo = Data.GameData.gameData.SendCmd(Data.GameCmd.Stage_DemonList, true, new object[] 
            { 
                GameData.gameData.envData.RoleStageRes[curStageIndex].ID
            });
        }

        /// <summary>
        /// Also detaches the reply handler, so a request still pending when the window closes no
        /// longer reaches it.
        /// </summary>
        public override void Close()
        {
            base.Close();
            Data.GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;
        }

        /// <summary>
        /// Receives replies to every command; only the one whose serial matches the latest request
        /// is used, and the handler detaches itself on that reply whatever its code. On code "0"
        /// with a Stage element it builds stageData, loads the background and sets mapShow; any
        /// other reply leaves the previous stage data and background in place.
        /// </summary>
        private void gameData_OnSendCmdReturn(Data.GameEventArgs e)
        {
            if (e.serialNo == serialNo)
            {
                Data.GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;

                if (e.code == "0")
                {
                    // Title is taken from curStageIndex as it stands when the reply arrives.
                    title = GameData.gameData.envData.RoleStageRes[curStageIndex].Name;

                    var elem = e.data.Element("Stage");
                    if (elem != null)
                    {
                        stageData = new StageData(elem);

                        // Background path uses the StageID parsed from the reply, e.g. stage/map/3
                        // for stage 3.
                        stageBg = (Texture)Resources.Load("stage/map/" + stageData.StageID);

                        mapShow = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each GUI pass: shows a pending battle report, draws the background, each demon's
        /// icon with its path dots, then all names on top, then the stage arrows and the bottom
        /// Close bar. The enabled flag gates icon clicks and every button drawn here.
        /// </summary>
        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            if (warData != null)
            {
                // The report popup is queued from the stored result and warData is cleared right
                // after, so each battle's report appears once.
                new BattleReport(warData).AddToPopup();
                warData = null;
            }

            if (stageBg != null)
            {
                // The bottom 38 pixels (26 + 4 + 4 + 4) are kept free for the bottom button bar;
                // ScaleAndCrop fills the rest without stretching, cropping what overflows.
                GUI2X.DrawTexture(new Rect(0, 0, (client.width), (client.height - 26 - 4 - 4 - 4)), stageBg, ScaleMode.ScaleAndCrop);
            }

            var rect = new Rect(0, 0, 32, 32);
            if (stageData != null)
            {
                // Centers the 492-pixel-wide layout horizontally: with client.width 572, x = (572
                // - 492) / 2 = 40, and only x positions are shifted.
                float x = (client.width - 492f) / 2;
                foreach (DemonData d in stageData.DemonDatas.Values)
                {
                    Dictionary<int, DemonDisplayData> dict;
                    DemonDisplayData data;
                    // Demons with no table entry for their StageID and ID are skipped here and in
                    // the name loop below.
                    if (demonDisplayDatas.TryGetValue(d.StageID, out dict) && dict.TryGetValue(d.ID, out data))
                    {
                        // Disabled demons are tinted gray; the tint also covers their path dots
                        // and is reset to white at the end of the entry.
                        GUI.color = d.Enabled ? Color.white : Color.gray;

                        Texture2D icon = GetDemonIcon(d.ID);

                        // Icon is centered on pos: for pos (113,175), x = 40 and a 32x32 icon, the
                        // rect is (137,159,32,32).
                        Rect r = new Rect(data.pos.x + x - (icon.width / 2), data.pos.y - (icon.height / 2),
                            icon.width, icon.height);
                        GUI2X.DrawTexture(r, icon);
                        // A click counts only when the window is enabled, the demon is enabled and
                        // the touch point, converted to GUI coordinates, falls inside the drawn
                        // icon rect.
                        if (enabled && d.Enabled && GUITouch.IsClick && r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            // The delegate runs when AttackDemonUI2 reports a battle: it reloads
                            // the current stage so the demon list is fetched again, and opens a
                            // message box offering View and Close.
                            Game.game.popupManager.AddPopup(new AttackDemonUI2(d, delegate(BattleData battleData)
                            {
                                msgShow = true;
                                // Declared before Show so the box callback can remove it; Show has
                                // returned and assigned it before any of its buttons can be
                                // pressed.
                                MsgWindow msgBox = null;
                                ChangeStage();
                                msgBox = MsgWindow.Show("A battle in progress!", null, delegate(MsgWindow.Result result)
                                {
                                    msgShow = false;

                                    Game.game.popupManager.Remove(msgBox);
                                    // View also pushes the battle scene with the result; with
                                    // either button warData is set, so the report popup appears on
                                    // the map's next pass.
                                    if (result.result == "View")
                                    {
                                        Game.game.PushScene(new Scene.War.BattleFieldScene(), battleData);
                                    }
                                    warData = battleData;
                                }, "View", BTN_CLOSE);
                            }));
                        }

                        // Dots are drawn after the icon, so where they overlap it they appear on
                        // top.
                        foreach (Vector2 p in data.path)
                        {
                            // Each dot is centered on its point with the same x shift as the
                            // icons.
                            GUI2X.DrawTexture(new Rect(p.x + x - (pathIcon.width / 2), p.y - (pathIcon.height / 2),
                                pathIcon.width, pathIcon.height), pathIcon);
                        }

                        GUI.color = Color.white;
                    }
                }

                // A second pass, so every name is drawn after all icons and dots and no
                // neighbouring icon covers it.
                foreach (DemonData d in stageData.DemonDatas.Values)
                {
                    Dictionary<int, DemonDisplayData> dict;
                    DemonDisplayData data;
                    if (demonDisplayDatas.TryGetValue(d.StageID, out dict) && dict.TryGetValue(d.ID, out data))
                    {
                        // Name plate is as wide as the measured text, 14 high and 30 pixels above
                        // the icon center.
                        Vector2 size = GUI2X.CalcSize2X(textStyleM, new GUIContent(d.Name));
                        GUI2X.DrawTexture(new Rect(data.pos.x + x - (size.x / 2), data.pos.y - 30,
                            size.x, 14), nameBg);

                        // A 300-wide label rect centered on the demon; the name is drawn first in
                        // black, offset by (1,1) as a shadow, then in white or gray on top.
                        var r = new Rect(data.pos.x + x - 150, data.pos.y - 30, 300, 12);
                        GUI.color = Color.black;
                        GUI2X.Label(RectExtension.Offset(r, new Vector2(1, 1)), d.Name, textStyleM);
                        GUI.color = d.Enabled ? Color.white : Color.gray;
                        GUI2X.Label(r, d.Name, textStyleM);
                        GUI.color = Color.white;
                    }
                }
            }

            // Stage arrows exist only outside the CurNewerTask mode.
            if (GameData.gameData.userData.CurNewerTask == 0)
            {
                // Back is enabled only above index 1, so index 0, used while CurNewerTask is
                // non-zero, cannot be reached from this mode.
                GUI.enabled = enabled && curStageIndex > 1;
                // Button sits just above the 38-pixel bottom strip, at y = client.height - 64; a
                // press while gameData.cmdLock is set is ignored without changing the stage.
                if (SoundButton.OnGUI(new Rect(0, (client.height - 26 - 4 - 4 - 4 - 26), 26, 26), "<", GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    curStageIndex--;
                    // Clamp keeps the index at 0 or above before ChangeStage reads RoleStageRes
                    // with it.
                    if (curStageIndex < 0)
                    {
                        curStageIndex = 0;
                    }
                    ChangeStage();
                }
                // Forward is enabled up to the last stage index, RoleStageRes.Length - 1.
                GUI.enabled = enabled && curStageIndex < GameData.gameData.envData.RoleStageRes.Length - 1;
                if (SoundButton.OnGUI(new Rect((client.width - 26), (client.height - 26 - 4 - 4 - 4 - 26), 26, 26), ">", GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    curStageIndex++;
                    if (curStageIndex >= GameData.gameData.envData.RoleStageRes.Length)
                    {
                        curStageIndex = GameData.gameData.envData.RoleStageRes.Length - 1;
                    }
                    ChangeStage();
                }
                // Restored so the bottom bar draws under its own enabled flags.
                GUI.enabled = true;
            }

            // OnGUI_Bottom returns the label of the pressed bottom button; Close closes the
            // window, which also detaches the reply handler.
            switch (OnGUI_Bottom(btns, new bool[] { enabled, enabled }))
            {
            case BTN_CLOSE:
                Close();
                break;
            }
        }

        /// <summary>
        /// Labels for the bottom bar; the single entry equals BTN_CLOSE, which the switch above
        /// matches.
        /// </summary>
        private string[] btns = new string[]
        {
            "Close"
        };

        private HeroIcon heroIcon = new HeroIcon();
    }
}
