/*
 * Shows what one building contains as a scrolling list. It lists the soldiers the building can
 * train, or, if there are none, the techs it can research, or, if there are neither, a scrollable
 * text with the building description and its current and next level abilities. Update rebuilds the
 * lists, their requirement infos and the job tables from GameData; the constructor runs it once,
 * and OnGUI runs it again whenever the timer's Logic() returns true. Each row shows either an
 * active job with its progress, Complete and cancel buttons, or two resource costs with a click
 * area that opens the soldier or tech popup. Job stops are sent with SendCmd, and the reply is
 * matched by serial number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Data;
using Data.Classes;
using System.Linq;

namespace MyGUI.BuildingClasses
{
    public class BuildingBox : IBuildingView
    {
        /// <summary>
        /// Polled in OnGUI. Each time Logic() returns true the lists are rebuilt, so the rows
        /// follow job progress and changed requirements.
        /// </summary>
        Core.Timer timer;
        VList list;
        List<SoldierResData> soldierResDatas = new List<SoldierResData>();
        List<TechResData> techResDatas = new List<TechResData>();
        /// <summary>
        /// Keyed by the IDs from ContainSoldier and ContainTech. The row methods index these by
        /// ResID, so the two must match or the indexer throws.
        /// </summary>
        Dictionary<int, RelInfo> soldierRelInfos = new Dictionary<int, RelInfo>();
        Dictionary<int, RelInfo> techRelInfos = new Dictionary<int, RelInfo>();

        /// <summary>
        /// Job tables for the city's soldier training and for tech research. They are null while
        /// the building is under construction.
        /// </summary>
        public Dictionary<int, JobData> soldierJobs;
        public Dictionary<int, JobData> techJobs;

        public BuildingBox(Rect rect, int cityID, int buildID, GUIStyle frameStyle, GUIStyle blankStyle)
        {
            this.rect = new Rect(rect);
            this.cityID = cityID;
            this.buildID = buildID;
            this.frameStyle = frameStyle;
            this.blankStyle = blankStyle;

            list = new VList(44, 4);
            timer = new Core.Timer(1000);

            progressBarFrame = new GUIStyle();
            progressBarFrame.border = new RectOffset(2, 2, 1, 1);
            progressBarFrame.normal.background = Resources.Load("gui/progressBar/frame") as Texture2D;

            cancelStyle = new GUIStyle();
            cancelStyle.normal.background = Resources.Load("gui/button/close") as Texture2D;
            cancelStyle.normal.textColor = Color.white;
            cancelStyle.active.background = Resources.Load("gui/button/close") as Texture2D;
            cancelStyle.border = new RectOffset(4, 5, 4, 5);

            progressBar = (Texture)Resources.Load("GUI/progressBar/bar", typeof(Texture));
            // Icons for the two cost resources shown on each row. The row methods read the
            // subResource entries under the same two numbers.
            item1 = (Texture)Resources.Load("icon/res/10001", typeof(Texture));
            item2 = (Texture)Resources.Load("icon/res/10002", typeof(Texture));
            techIcon = new TechIcon();
            soldierIcon = new SoldierIcon();

            descStyle = new GUIStyle(GUIStyles.textFieldWhite);
            descStyle.alignment = TextAnchor.UpperLeft;

            label = new ScrollLabel();
            lockIcon = (Texture)Resources.Load("icon/build/lock", typeof(Texture));

            Update();
        }


        Data.Classes.BuildData buildData;
        int buildID;
        int cityID;
        Data.Classes.CityData cityData;
        public Rect rect = new Rect();


        GUIStyle frameStyle;
        GUIStyle blankStyle;
        GUIStyle progressBarFrame;
        GUIStyle cancelStyle;

        Texture progressBar;
        Texture item1;
        TechIcon techIcon;
        SoldierIcon soldierIcon;
        Texture item2;

        string serialNo;

        GUIStyle descStyle;
        ScrollLabel label;

        /// <summary>
        /// X, Y, Width and Height read and write the public rect, which OnGUI uses as the list
        /// area. Changing them moves or resizes the list on the next draw.
        /// </summary>
        public float X
        {
            get
            {
                return rect.x;
            }
            set
            {
                rect.x = value;
            }
        }

        public float Y
        {
            get
            {
                return rect.y;
            }
            set
            {
                rect.y = value;
            }
        }

        public float Width
        {
            get
            {
                return rect.width;
            }
            set
            {
                rect.width = value;
            }
        }

        public float Height
        {
            get
            {
                return rect.height;
            }
            set
            {
                rect.height = value;
            }
        }

        /// <summary>
        /// Clears everything first, so a building that is now under construction, or no longer
        /// found, ends up with empty lists and null job tables. cityID must exist in Citys, because
        /// cityData is used without a null check.
        /// </summary>
        public void Update()
        {
            soldierResDatas.Clear();
            techResDatas.Clear();
            techRelInfos.Clear();
            soldierRelInfos.Clear();
            soldierJobs = null;
            techJobs = null;

            GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData);
            cityData.Builds.TryGetValue(buildID, out buildData);
            // A building under construction offers no soldiers or techs, so nothing is loaded, and
            // OnGUI then draws nothing.
            if (buildData != null && buildData.Status != BuildData.BuildStatus.Building)
            {

                soldierJobs = GameData.gameData.userData.getSoldierJobs(cityID);
                techJobs = GameData.gameData.userData.TechJobs;

                if (buildData.ResData.ContainSoldier.Length > 0)
                {
                    SoldierResData sr;
                    foreach (int ID in buildData.ResData.ContainSoldier)
                    {
                        // IDs missing from SoldierRes are skipped. A repeated ID would make the
                        // dictionary Add throw.
                        if (GameData.gameData.envData.SoldierRes.TryGetValue(ID, out sr))
                        {
                            soldierResDatas.Add(sr);
                            soldierRelInfos.Add(ID, DataUtil.GetRelInfo(cityData, sr.Relation[0], cityData.Able.ar_BuildResLoss));
                        }
                    }

                    // Sorts ascending by FightValue using subtraction. For example, values 30 and
                    // 50 compare as -20, so the 30 row comes first.
                    soldierResDatas.Sort((x, y) => { return x.FightValue - y.FightValue; });
                }

                if (buildData.ResData.ContainTech.Length > 0)
                {

                    TechResData tr;
                    foreach (int ID in buildData.ResData.ContainTech)
                    {
                        if (GameData.gameData.envData.TechRes.TryGetValue(ID, out tr))
                        {
                            techResDatas.Add(tr);
                            IDLevelData item;
                            // An unresearched tech shows its first relation, and a researched one
                            // shows Relation[Level], the next level. At MaxLevel it shows its own
                            // level's relation, Relation[Level - 1], as TechUI does.
                            if (!GameData.gameData.userData.Techs.TryGetValue(tr.ResID, out item))
                            {
                                techRelInfos.Add(ID, DataUtil.GetRelInfo(cityData, tr, tr.Relation[0]));
                            }
                            else if (item.Level < tr.MaxLevel)
                            {
                                techRelInfos.Add(ID, DataUtil.GetRelInfo(cityData, tr, tr.Relation[item.Level]));
                            }
                            else
                            {
                                techRelInfos.Add(ID, DataUtil.GetRelInfo(cityData, tr, tr.Relation[item.Level - 1]));
                            }
                        }
                    }
                }
            }

            // Restarts the timer, so the next rebuild is counted from this one.
            timer.Start();
        }

        Texture lockIcon;

        /// <summary>
        /// The status check and the description use the buildData passed in, while the lists come
        /// from the last Update. Soldiers take priority: techs are listed only when no soldier was
        /// resolved.
        /// </summary>
        public void OnGUI(Data.Classes.CityData cityData, Data.Classes.BuildData buildData, bool enabled)
        {
            if (timer != null && timer.Logic())
            {
                Update();
            }

            if (buildData != null && buildData.Status != BuildData.BuildStatus.Building)
            {

                if (soldierResDatas.Count > 0)
                {
                    list.OnGUI(enabled, rect, soldierResDatas, SoldierOnGUI, blankStyle);
                }
                else if (techResDatas.Count > 0)
                {
                    list.OnGUI(enabled, rect, techResDatas, TechOnGUI, blankStyle);
                }
                else
                {
                    string ableStr = string.Empty;
                    // Relation[Level - 1] is the current level's relation, so Level must be at
                    // least 1 here. At level 2 of MaxLevel 5 this reads Relation[1] for the
                    // current text and Relation[2] for the "Next Level" text; at MaxLevel only the
                    // current text appears.
                    RelationData nextRelData = buildData.ResData.Relation[buildData.Level - 1];
                    if (!string.IsNullOrEmpty(nextRelData.Able.Desc))
                        ableStr = nextRelData.Able.Desc + "\n";
                    if (buildData.Level < buildData.ResData.MaxLevel)
                    {
                        RelationData next = buildData.ResData.Relation[buildData.Level];
                        if (!string.IsNullOrEmpty(next.Able.Desc))
                            ableStr = ableStr + "Next Level: " + next.Able.Desc;
                    }
                    label.OnGUI(rect, buildData.ResData.Desc + "\n" + ableStr, new RectOffset(8, 8, 8, 8), frameStyle, descStyle, enabled);
                }
            }
        }

        /// <summary>
        /// Draws one soldier row inside a group for itemRect, so all rects are row-relative. If a
        /// job exists for this soldier ID the row shows the job; otherwise it shows the costs and a
        /// click area. Both branches open the row group, and the shared EndGroup at the end closes
        /// it.
        /// </summary>
        public void SoldierOnGUI(bool enabled, Rect clip, Rect itemRect, SoldierResData resData)
        {
            RelInfo soldierInfo = soldierRelInfos[resData.ResID];

            Rect iconRect = new Rect(6, 6, 32, 32);
            Rect nameRect = new Rect(45, 4, 2, 16);
            // The name width is the box Width minus 45, not the row width.
            nameRect.width = Width - nameRect.x;

            Rect item1Rect = new Rect(45, nameRect.y + nameRect.height + 4, 16, 16);
            Rect item1NumRect = new Rect(item1Rect.x + item1Rect.width + 4, item1Rect.y, 40, 16);

            Rect item2Rect = new Rect(120, nameRect.y + nameRect.height + 4, 16, 16);
            Rect item2NumRect = new Rect(item2Rect.x + item2Rect.width + 4, item1Rect.y, 40, 16);

            Rect cancelRect = new Rect(itemRect.width - 16 - 4, 4, 16, 16);
            Rect progressRect = new Rect(nameRect.x, nameRect.y + nameRect.height, 60, 14);
            Rect progressBarRect = new Rect(nameRect.x, progressRect.y + progressRect.height, 60, 8);
            // The Complete button starts 4 pixels right of the 60-wide bar, at x 109, and
            // stretches to 4 pixels from the row's right edge. Its bottom sits 2 pixels above the
            // row's bottom.
            Rect completeBtnRect = new Rect(progressBarRect.x + progressBarRect.width + 4, itemRect.height - 2 - 20, 0, 20);
            completeBtnRect.width = itemRect.width - 4 - completeBtnRect.x;

            string item1Num = string.Empty;
            string item2Num = string.Empty;

            JobData jobData = null;
            // A value of 1 means nothing is done and gives an empty bar. It stays 1 for Wait and
            // for any status other than Run.
            float remainingPercent = 1f;

            int soldierID = 0;
            string soldierName = string.Empty;

            GUIStyle item1Style = null;
            GUIStyle item2Style = null;

            string timeStr = "Time: xx:xx:xx";

            soldierID = resData.ResID;
            soldierName = resData.Name;
            // soldierJobs is keyed by soldier ID, so a soldier row shows at most one job.
            if (soldierJobs != null && soldierJobs.TryGetValue(soldierID, out jobData))
            {

                GUI.enabled = true;

                GUI2X.BeginGroup(itemRect, frameStyle);

                GUI2X.Label(nameRect, soldierName, GUIStyles.textFieldWhite);
                soldierIcon.OnGUI(iconRect, soldierID, jobData.AllCount);

                switch (jobData.Status)
                {
                    case JobData.JobStatus.Wait:
                        remainingPercent = 1;
                        GUI2X.Label(progressRect, "waiting...", GUIStyles.textFieldWhite);
                        break;
                    case JobData.JobStatus.Run:
                        timeStr = TimeUtil.getTimeRemainingStr(jobData.ETime);
                        remainingPercent = TimeUtil.getTimeRemainingPercent(jobData.STime, jobData.ETime);
                        GUI2X.Label(progressRect, timeStr, GUIStyles.textFieldWhite);

                        GUI.enabled = enabled;

                        if (SoundButton.OnGUI(completeBtnRect, "Complete", GUIStyles.button2))
                        {
                            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Unit_Complete, jobData.STime, jobData.TimeLong, JobCompletCallback, jobData.JobID));
                        }

                        GUI.enabled = enabled;

                        break;
                }

                GUI2X.BeginGroup(progressBarRect, progressBarFrame);
                GUI2X.DrawTexture(new Rect(1, 1, (progressBarRect.width - 2) * (1 - remainingPercent), progressBarRect.height - 2), progressBar);

                GUI2X.EndGroup();

                GUI.enabled = enabled;
                if (SoundButton.OnGUI(cancelRect, string.Empty, cancelStyle))
                    MessageBox.Show("Stop this job?", jobData.JobID, OnJobStopCallback, "Yes", "No");
                GUI.enabled = true;

            }
            else
            {
                item1Style = soldierInfo.subResource[10001].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
                item2Style = soldierInfo.subResource[10002].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;

                item1Num = soldierInfo.subResource[10001].count.ToString();
                item2Num = soldierInfo.subResource[10002].count.ToString();


                // Clicks are tested by hand against the row clipped to the visible list area. A
                // row scrolled partly out of view only reacts in its visible part.
                if (enabled && GUITouch.IsClick)
                {
                    if (itemRect.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                    {
                        Game.sfxSource.PlayOneShot(Sound.Button);
                        Game.game.popupManager.AddPopup(new SoldierUI(cityID, buildID, soldierID));
                    }
                }

                GUI2X.BeginGroup(itemRect, frameStyle);

                GUI2X.Label(nameRect, soldierName, GUIStyles.textFieldWhite);
                soldierIcon.OnGUI(iconRect, soldierID);

                // The lock overlays the icon's top right corner: xMax 38 - 18 gives x 20, and y is
                // 8.
                if (!soldierInfo.checkMet && lockIcon != null)
                {
                    Rect lockRect = new Rect(iconRect.xMax - 18, iconRect.y + 2, 16, 16);
                    GUI2X.DrawTexture(lockRect, lockIcon);
                }

                GUI2X.DrawTexture(item1Rect, item1);
                GUI2X.DrawTexture(item2Rect, item2);
                GUI2X.Label(item1NumRect, item1Num, item1Style);
                GUI2X.Label(item2NumRect, item2Num, item2Style);
            }

            // Closes the row group opened by whichever branch ran.
            GUI2X.EndGroup();
        }

        public void TechOnGUI(bool enabled, Rect clip, Rect itemRect, TechResData resData)
        {
            RelInfo techInfo = techRelInfos[resData.ResID];

            Rect iconRect = new Rect(6, 6, 32, 32);
            Rect nameRect = new Rect(45, 4, 2, 16);
            nameRect.width = Width - nameRect.x;

            Rect item1Rect = new Rect(45, nameRect.y + nameRect.height + 4, 16, 16);
            Rect item1NumRect = new Rect(item1Rect.x + item1Rect.width + 4, item1Rect.y, 40, 16);

            Rect item2Rect = new Rect(120, nameRect.y + nameRect.height + 4, 16, 16);
            Rect item2NumRect = new Rect(item2Rect.x + item2Rect.width + 4, item1Rect.y, 40, 16);

            Rect cancelRect = new Rect(itemRect.width - 16 - 4, 4, 16, 16);

            Rect progressRect = new Rect(nameRect.x, nameRect.y + nameRect.height, 60, 14);
            Rect progressBarRect = new Rect(nameRect.x, progressRect.y + progressRect.height, 60, 8);

            Rect completeBtnRect = new Rect(progressBarRect.x + progressBarRect.width + 4, itemRect.height - 2 - 20, 0, 20);
            completeBtnRect.width = itemRect.width - 4 - completeBtnRect.x;

            string item1Num = string.Empty;
            string item2Num = string.Empty;

            JobData jobData = null;
            float remainingPercent = 1f;

            int resID = 0;
            string techName = string.Empty;

            GUIStyle item1Style = null;
            GUIStyle item2Style = null;

            string timeStr = "Time: xx:xx:xx";

            resID = resData.ResID;
            techName = resData.Name;
            // Tech jobs aren't keyed by tech ID, so the values are scanned for the first non-null
            // job with this ResID. A null table means no job.
            jobData = techJobs == null ? null : techJobs.Values.Where(item => item != null && item.ResID == resID).FirstOrDefault();
            if (jobData != null)
            {
                GUI.enabled = true;
                GUI2X.BeginGroup(itemRect, frameStyle);

                GUI2X.Label(nameRect, techName, GUIStyles.textFieldWhite);
                // The job view labels the icon with the job's target level, while the cost view
                // below uses techInfo.curLevel.
                techIcon.OnGUI(iconRect, resID, jobData.Target);

                switch (jobData.Status)
                {
                    case JobData.JobStatus.Wait:
                        remainingPercent = 1;
                        GUI2X.Label(progressRect, "waiting...", GUIStyles.textFieldWhite);
                        break;
                    case JobData.JobStatus.Run:
                        timeStr = TimeUtil.getTimeRemainingStr(jobData.ETime);
                        GUI2X.Label(progressRect, timeStr, GUIStyles.textFieldWhite);
                        remainingPercent = TimeUtil.getTimeRemainingPercent(jobData.STime, jobData.ETime);
                        GUI.enabled = enabled;

                        if (SoundButton.OnGUI(completeBtnRect, "Complete", GUIStyles.button2))
                        {

                            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Tech_Complete, jobData.STime, jobData.TimeLong, JobCompletCallback, jobData.JobID));

                        }
                        GUI.enabled = enabled;
                        break;
                }

                GUI2X.BeginGroup(progressBarRect, progressBarFrame);

                GUI2X.DrawTexture(new Rect(1, 1, (progressBarRect.width - 2) * (1 - remainingPercent), progressBarRect.height - 2), progressBar);

                GUI2X.EndGroup();

                GUI.enabled = enabled;
                if (SoundButton.OnGUI(cancelRect, string.Empty, cancelStyle))
                    MessageBox.Show("Stop this job?", jobData.JobID, OnJobStopCallback, "Yes", "No");
                GUI.enabled = true;

            }
            else
            {
                // Costs come from the relation chosen in Update. A red label marks a cost that
                // isn't met.
                item1Style = techInfo.subResource[10001].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
                item2Style = techInfo.subResource[10002].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;

                item1Num = techInfo.subResource[10001].count.ToString();
                item2Num = techInfo.subResource[10002].count.ToString();


                if (enabled && GUITouch.IsClick)
                {
                    if (itemRect.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                    {
                        Game.sfxSource.PlayOneShot(Sound.Button);
                        Game.game.popupManager.AddPopup(new TechUI(cityID, buildID, resID));
                    }
                }

                GUI2X.BeginGroup(itemRect, frameStyle);

                GUI2X.Label(nameRect, techName, GUIStyles.textFieldWhite);
                techIcon.OnGUI(iconRect, resID, ("Lv: " + techInfo.curLevel));

                if (!techInfo.checkMet && lockIcon != null)
                {
                    Rect lockRect = new Rect(iconRect.xMax - 18, iconRect.y + 2, 16, 16);
                    GUI2X.DrawTexture(lockRect, lockIcon);
                }

                GUI2X.DrawTexture(item1Rect, item1);
                GUI2X.DrawTexture(item2Rect, item2);
                GUI2X.Label(item1NumRect, item1Num, item1Style);
                GUI2X.Label(item2NumRect, item2Num, item2Style);
            }

            GUI2X.EndGroup();
        }

        /// <summary>
        /// r.args is the JobID given to MessageBox.Show. The reply handler is subscribed before the
        /// command is sent.
        /// </summary>
        protected void OnJobStopCallback(MessageBox.Result r)
        {
            if (r.result == "Yes")
            {
                GameData.gameData.OnSendCmdReturn += On_My_JobStop;
                serialNo = GameData.gameData.SendCmd(GameCmd.My_JobStop,true, r.args);
            }
        }

        protected void On_My_JobStop(GameEventArgs e)
        {
            // Only the serial number is compared. The handler removes itself on the matching
            // reply, and on code "0" it refreshes the city scene.
            if (e.serialNo.Equals(serialNo))
            {
                GameData.gameData.OnSendCmdReturn -= On_My_JobStop;
                if (e.code == "0")
                {
                    if (Game.game.scene is Scene.City.CityScene)
                        (Game.game.scene as Scene.City.CityScene).Refresh(false);
                }
            }
        }

        /// <summary>
        /// The consume popups for both soldier and tech completion call this when they report back.
        /// </summary>
        protected void JobCompletCallback(GameEventArgs e)
        {
            NativeUnit.Update();
        }

        public void Release()
        {

        }
    }
}
