/*
 * Draws one building's info panel. A framed header shows the icon, name and level, and the area
 * below shows one of three things: Details and Upgrade buttons, a job that is waiting, or a
 * running job with a countdown, progress bar, cancel button and Complete button. Update must run
 * first: it stores the city and building, looks up the building's job, and picks the show mode and
 * texts. OnGUI only draws from that state, and does nothing while no building has been set.
 * Upgrade and job-stop requests go through GameData.SendCmd and are matched to their replies by
 * the stored serial number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Data;
using Data.Classes;
using Scene.City;

namespace MyGUI.BuildingClasses
{
    public class BuildInfoRenderer
    {
        /// <summary>
        /// Caches icon textures by BuildRes, so switching between buildings doesn't reload them. A
        /// failed load is cached as null, and OnGUI then skips drawing it.
        /// </summary>
        private Dictionary<int, Texture> iconDic = new Dictionary<int, Texture>();

        public BuildInfoRenderer(Rect rect)
        {
            //建筑等级倒计时显示区域
            this.rect = new Rect(rect);
            // The header frame is the full panel width and 68 high, and the rects below are
            // relative to it. The level line sits at y 20, the time line at y 36 and the progress
            // bar at y 52, so the 8-high bar ends at 60, inside the frame.
            frameRect = new Rect(0, 0, rect.width, 68);

            iconRect = new Rect(4, 4, 60, 60);
            nameRect = new Rect(68, 4, 150, 16);
            levelRect = new Rect(nameRect.x, nameRect.y + nameRect.height, 150, 16);

            ableRect = new Rect(levelRect.x, levelRect.y + levelRect.height, 0, 0);
            // Fills the rest of the frame up to a 4 pixel margin. For a 300-wide panel it is 300 -
            // 4 - 68 = 228 wide and 68 - 4 - 36 = 28 high.
            ableRect.width = frameRect.width - 4 - ableRect.x;
            ableRect.height = frameRect.height - 4 - ableRect.y;

            timeRect = new Rect(nameRect.x, levelRect.y + levelRect.height, 120, 16);
            // The cancel button sits 4 pixels in from the frame's top right corner.
            cancelRect = new Rect(frameRect.width - 16 - 4, 4, 16, 16);
            progressBarRect = new Rect(nameRect.x, timeRect.y + timeRect.height, frameRect.width - nameRect.x - 4, 8);

            // The bottom 26 pixels hold either one full-width Complete button or two buttons split
            // by a 4 pixel gap. For a width of 300, each of the two is 148 wide and Upgrade starts
            // at x 152.
            speedUpRect = new Rect(0, rect.height - 26, rect.width, 26);
            detailsRect = new Rect(0, rect.height - 26, (rect.width - 4) / 2, 26);
            upgradeRes = new Rect(detailsRect.xMax + 4, rect.height - 26, (rect.width - 4) / 2, 26);

            progressBar = (Texture)Resources.Load("GUI/progressBar/bar", typeof(Texture));

            //名称样式
            nameStyle = new GUIStyle();
            nameStyle.normal.textColor = Color.black;
            nameStyle.alignment = TextAnchor.MiddleLeft;
            nameStyle.clipping = TextClipping.Overflow;
            nameStyle.normal.textColor = GUIStyles.ColorSp;

            //取消样式
            cancelStyle = new GUIStyle();
            cancelStyle.normal.background = Resources.Load("gui/button/close") as Texture2D;
            cancelStyle.normal.textColor = Color.white;
            cancelStyle.active.background = Resources.Load("gui/button/close") as Texture2D;
            cancelStyle.active.textColor = Color.white;
            cancelStyle.alignment = TextAnchor.MiddleCenter;
            cancelStyle.border = new RectOffset(4, 5, 4, 5);
            cancelStyle.font = GUIStyles.midFont;

            frameStyle = new GUIStyle();
            frameStyle.normal.background = Resources.Load("gui/window/frame") as Texture2D;
            frameStyle.border = new RectOffset(20, 4, 4, 4);

            progressBarFrame = new GUIStyle();
            progressBarFrame.border = new RectOffset(2, 2, 1, 1);
            progressBarFrame.normal.background = Resources.Load("gui/progressBar/frame") as Texture2D;
        }

        /// <summary>
        /// Update picks the mode from the build status and whether a job was found. normal shows
        /// Details and Upgrade, wait shows a job that hasn't started, and build shows a running job
        /// with its countdown.
        /// </summary>
        enum ShowMode
        {
            normal,
            build,
            wait
        }

        ShowMode showMode = ShowMode.normal;
        GUIStyle frameStyle;
        GUIStyle nameStyle;
        GUIStyle cancelStyle;
        GUIStyle progressBarFrame;

        #region 布局信息
        Rect nameRect;
        Rect iconRect;
        Rect ableRect;
        Rect levelRect;
        Rect detailsRect;
        Rect speedUpRect;
        Rect cancelRect;
        Rect timeRect;
        Rect progressBarRect;
        #endregion


        Texture icon;
        Texture progressBar;

        string timeStr;
        string nameStr;
        string levelStr;

        BuildData buildData;
        CityData cityData;
        JobData jobData;

        float remainingPercent;
        Rect rect;
        Rect frameRect;

        /// <summary>
        /// Serial number of the last command sent. The reply handlers compare against it so they
        /// ignore replies to other commands.
        /// </summary>
        string serialNo;

        Rect upgradeRes;
        /// <summary>
        /// Requirement check for the next level. Only the default status branch of Update sets it,
        /// and while it is null the Upgrade button stays disabled.
        /// </summary>
        RelInfo relInfo;
        RelationData nextRelData;

        /// <summary>
        /// Draws inside two nested groups: the outer panel and, inside it, the header frame. Each
        /// branch closes the frame group itself before drawing the bottom buttons outside it, and
        /// the final EndGroup closes the panel group. GUI.enabled is put back to true after each
        /// gated control, so the caller's enabled flag only applies where intended.
        /// </summary>
        public void OnGUI(bool enabled, UIResult.Callback callback)
        {
            if (buildData == null) return;
            GUI.enabled = true;
            GUI2X.BeginGroup(rect);

            GUI2X.BeginGroup(frameRect, frameStyle);

            GUI2X.Label(nameRect, nameStr, nameStyle);
            GUI2X.Label(levelRect, levelStr, nameStyle);

            if (icon != null)
                GUI2X.DrawTexture(iconRect, icon);

            switch (showMode)
            {
                case ShowMode.normal:
                    GUI2X.EndGroup();
                    //判断等级是否已到达最大
                    if (buildData.Level >= buildData.ResData.MaxLevel)
                    {
                        GUI.enabled = enabled;
                        if (SoundButton.OnGUI(new Rect(0, rect.height - 26, rect.width, 26), "Details", GUIStyles.button))
                        {

                            Game.game.popupManager.AddPopup(new UpgradeUI(cityData.CityID, buildData.ID));
                        }
                        GUI.enabled = true;
                    }
                    else
                    {
                        GUI.enabled = enabled;

                        if (SoundButton.OnGUI(detailsRect, "Details", GUIStyles.button))
                        {
                            Game.game.popupManager.AddPopup(new UpgradeUI(cityData.CityID, buildData.ID));
                        }

                        GUI.enabled = enabled && relInfo != null && relInfo.met && cityData.OldRoleID == 0;

                        // A click while cmdLock is set is ignored. The reply handler is subscribed
                        // before the command is sent, and it unsubscribes itself once a reply with
                        // this serial number arrives.
                        if (SoundButton.OnGUI(upgradeRes, "Upgrade", GUIStyles.button) && !GameData.gameData.cmdLock)
                        {

                            GameData.gameData.OnSendCmdReturn += On_My_BuildUp;
                            serialNo = GameData.gameData.SendCmd(GameCmd.My_BuildUp,true, cityData.CityID, buildData.ID);
                        }

                        GUI.enabled = true;
                    }
                    break;
                case ShowMode.wait:

                    // A waiting job hasn't started, so the percent is pinned at 1 and the bar is
                    // drawn with a fill width of zero.
                    remainingPercent = 1;
                    GUI2X.Label(timeRect, timeStr, GUIStyles.textFieldWhite);

                    GUI2X.BeginGroup(progressBarRect, progressBarFrame);
                    GUI2X.DrawTexture(new Rect(1, 1, (progressBarRect.width - 2) * (1 - remainingPercent), progressBarRect.height - 2), progressBar);
                    GUI2X.EndGroup();

                    GUI.enabled = enabled;
                    if (SoundButton.OnGUI(cancelRect, string.Empty, cancelStyle))
                        MessageBox.Show("Stop this job?", jobData.JobID, OnJobStopCallback, "Yes", "No");
                    GUI.enabled = true;

                    // Closes the header frame. Details and Upgrade are then drawn disabled, so the
                    // bottom row keeps its layout but can't be clicked.
                    GUI2X.EndGroup();

                    //禁用建筑详情按钮和升级按钮
                    GUI.enabled = false;

                    SoundButton.OnGUI(detailsRect, "Details", GUIStyles.button);
                    SoundButton.OnGUI(upgradeRes, "Upgrade", GUIStyles.button);

                    GUI.enabled = true;

                    break;
                case ShowMode.build:

                    // Recomputed every frame, so the bar advances between Update calls, while
                    // timeStr changes only when Update runs. The fill width is (width - 2) * (1 -
                    // remaining): with an inner width of 226 and 0.25 remaining it is 169.5.
                    remainingPercent = TimeUtil.getTimeRemainingPercent(jobData.STime, jobData.ETime);

                    GUI2X.Label(timeRect, timeStr, GUIStyles.textFieldWhite);

                    GUI2X.BeginGroup(progressBarRect, progressBarFrame);
                    GUI2X.DrawTexture(new Rect(1, 1, (progressBarRect.width - 2) * (1 - remainingPercent), progressBarRect.height - 2), progressBar);
                    GUI2X.EndGroup();

                    GUI.enabled = enabled;
                    if (SoundButton.OnGUI(cancelRect, string.Empty, cancelStyle))
                        MessageBox.Show("Stop this job?", jobData.JobID, OnJobStopCallback, "Yes", "No");
                    GUI.enabled = true;

                    GUI2X.EndGroup();
                    GUI.enabled = enabled;

                    // Opens the consume popup with the job's start time and length, and
                    // BuildCompletCallback runs when the popup reports back.
                    if (SoundButton.OnGUI(speedUpRect, "Complete", GUIStyles.button2))
                    {
                        Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Build_Complete, jobData.STime, jobData.TimeLong, BuildCompletCallback, jobData.JobID));
                    }

                    GUI.enabled = true;
                    break;
            }
            GUI2X.EndGroup();
        }

        /// <summary>
        /// Resets to normal mode and clears relInfo, then resolves the job and picks the mode from
        /// the build status. A job status with no matching job falls back to normal. It always
        /// returns true.
        /// </summary>
        public bool Update(CityData cityData, BuildData buildData)
        {
            this.cityData = cityData;
            this.buildData = buildData;

            nameStr = this.buildData.ResData.Name;
            levelStr = "Level: " + this.buildData.Level;
            showMode = ShowMode.normal;
            relInfo = null;
            if (!iconDic.TryGetValue(buildData.BuildRes, out icon))
            {
                icon = (Texture)Resources.Load("icon/build/" + buildData.BuildRes, typeof(Texture));
                iconDic.Add(buildData.BuildRes, icon);
            }
            //新的任务建设
            GameData.gameData.userData.getBuildJobs(cityData.CityID).TryGetValue(buildData.ID, out jobData);
            switch (buildData.Status)
            {
                // Both waiting states show "Waiting...". The level line shows the target level for
                // an upgrade and is left empty for a new build.
                case BuildData.BuildStatus.UpWait:
                    timeStr = "Waiting...";
                    if (jobData != null)
                    {
                        showMode = ShowMode.wait;
                        levelStr = "Upgrade To Level:" + jobData.Target;
                    }
                    else
                    {
                        showMode = ShowMode.normal;
                    }
                    break;
                case BuildData.BuildStatus.BuildWait:
                    timeStr = "Waiting...";
                    if (jobData != null)
                    {
                        showMode = ShowMode.wait;
                        levelStr = "";
                    }
                    else
                    {
                        showMode = ShowMode.normal;
                    }
                    break;
                case BuildData.BuildStatus.Uping:
                    if (jobData != null)
                    {
                        showMode = ShowMode.build;
                        timeStr = "Time: " + TimeUtil.getTimeRemainingStr(jobData.ETime);
                        levelStr = "Upgrade To Level: " + jobData.Target;
                    }
                    else
                    {
                        showMode = ShowMode.normal;
                    }
                    break;
                case BuildData.BuildStatus.Building:
                    if (jobData != null)
                    {
                        showMode = ShowMode.build;
                        timeStr = "Time: " + TimeUtil.getTimeRemainingStr(jobData.ETime);
                        levelStr = "Building...";
                    }
                    else
                    {
                        showMode = ShowMode.normal;
                    }
                    break;
                default:
                    // Relation[Level] is the next level's relation. A level 2 building with three
                    // relations checks Relation[2]; at level 3 there is no next entry, so relInfo
                    // stays null and Upgrade stays disabled.
                    if (this.buildData.Level < this.buildData.ResData.Relation.Length)
                    {
                        nextRelData = this.buildData.ResData.Relation[this.buildData.Level];
                        relInfo = DataUtil.GetRelInfo(cityData, this.buildData.ResData, nextRelData);
                    }
                    else
                    {
                        nextRelData = null;
                        relInfo = null;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// r.args carries the JobID that was passed to MessageBox.Show, and it is forwarded as the
        /// stop command's argument.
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
            // Replies are matched on both the command and the serial number, so a reply to some
            // other command can't unsubscribe this handler. On code "0" the city scene is
            // refreshed and ChangeSelect(0) is called.
            if (e.cmd == GameCmd.My_JobStop && e.serialNo.Equals(serialNo))
            {
                GameData.gameData.OnSendCmdReturn -= On_My_JobStop;
                if (e.code == "0")
                {
                    if (Game.game.scene is CityScene)
                    {
                        (Game.game.scene as CityScene).Refresh(false);
                        (Game.game.scene as CityScene).ChangeSelect(0);
                    }
                }
            }
        }

        protected void BuildCompletCallback(GameEventArgs e)
        {
            // Runs when the consume popup reports back for a building job, and only calls
            // NativeUnit.Update.
            NativeUnit.Update();
        }

        protected void On_My_BuildUp(GameEventArgs e)
        {
            // Matched the same way as the job-stop reply. A non-zero code still unsubscribes the
            // handler but refreshes nothing.
            if (e.cmd == GameCmd.My_BuildUp && e.serialNo == serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_BuildUp;
                if (e.code == "0")
                {
                    if (Game.game.scene is CityScene)
                    {
                        (Game.game.scene as CityScene).Refresh(false);
                        NativeUnit.Update();
                    }
                }
            }
        }
    }
}
