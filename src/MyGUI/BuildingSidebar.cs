/*
 * A sidebar that shows one building of one city: a header renderer, a divider line, and a
 * building-specific panel beneath them. Update looks up the city and building in the user's data
 * each time the timer fires, then refreshes the header. It rebuilds the panel only when none
 * exists or the building's status changed, and chooses the panel class from the building's
 * BuildRes value. If either lookup fails, the callback is told to close. SetData retargets an open
 * sidebar by clearing the panel so the following Update builds a fresh one.
 */
using UnityEngine;
using Data;
using Data.Classes;
using Core;
using MyGUI.BuildingClasses;

namespace MyGUI
{
    public class BuildingSidebar : SidebarBaseEx
    {
        Timer timer;
		Rect lineRect;
        public int clazz; //类型

        public int cityID; //城市ID
        private int buildID; //建筑ID
        Data.Classes.BuildData curBuildData;
        private CityData cityData;
        IBuildingView view;
        BuildInfoRenderer buildInfo;
        UIResult.Callback callback;
        BuildData.BuildStatus preStatus;

        public BuildingSidebar(int clazz, int cityID, int buildID, UIResult.Callback callback)
        {
            this.clazz = clazz;

            this.cityID = cityID;
            this.buildID = buildID;
            this.callback = callback;
		
            // The initial rect begins at the right edge of the screen, is 200 wide, and spans the
            // full screen height.
            Init(new Rect(Game.screenWidth, 0, 200, Game.screenHeight));
        }

		protected override void Init(Rect rect)
		{
            base.Init(rect);
            // The header occupies 0–98 and the divider 102–106. Every panel starts at lineRect.y +
            // 8 = 110 and takes the rest of the client height.
            lineRect = new Rect(0, 102, client.width, 4);
            this.buildInfo = new BuildInfoRenderer(new Rect(0, 0, client.width, 98));

            this.view = null;

            // OnSidebar polls timer.Logic() to throttle how often Update re-reads the city data.
            timer = new Timer(1000);

            // Update runs once here so that the first frame already has data and a panel.
            Update();
		}

        public void SetData(int clazz, int cityID, int buildID, UIResult.Callback callback)
        {
            this.clazz = clazz;
            this.cityID = cityID;
            this.buildID = buildID;
            this.callback = callback;

            // Clearing the view forces Update to build a panel for the new target, even if the new
            // building's status equals preStatus.
            this.view = null;
            Update();
        }

        bool Update()
        {
            // On a failed lookup, TryGetValue sets the field to null. OnSidebar checks for that
            // null before drawing the panel.
            if (!GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData))
            {
                return false;
            }

            if (!cityData.Builds.TryGetValue(buildID, out curBuildData))
            {
                return false;
            }

            if (buildInfo != null)
            {
                buildInfo.Update(cityData, curBuildData);
            }

            // The panel is rebuilt only when it is missing or the status changed. Between ticks
            // the same instance is kept, so its scroll position and pending request subscriptions
            // survive.
            if (view == null || preStatus != curBuildData.Status)
            {
                preStatus = curBuildData.Status;
                // When OldRoleID is positive, or the building is under construction or waiting,
                // only the three main-building values get MainBox, and every other value gets
                // DescBox.
                if (cityData.OldRoleID > 0 || curBuildData.Status == BuildData.BuildStatus.Building || curBuildData.Status == BuildData.BuildStatus.BuildWait)
                {
                    switch (curBuildData.BuildRes)
                    {
                        case 71001:
                        case 72001:
                        case 73001:
                            view = new MainBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y-8), cityID, this.frameStyle, this.bannerStyle);
                            break;
                        default:
                            view = new DescBox(new Rect(0,  lineRect.y + 8, client.width, client.height - lineRect.y - 8), cityID, buildID,
                                this.frameStyle, this.blankStyle);
                            break;
                    }
                }
                else
                {
                    // Each case lists three BuildRes values that share one panel class. Any value
                    // not listed falls back to BuildingBox.
                    switch (curBuildData.BuildRes)
                    {
                        case 71001:
                        case 72001:
                        case 73001:
                            view = new MainBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y-8), cityID, this.frameStyle, this.bannerStyle);
                            break;
                        case 71004:
                        case 72004:
                        case 73004:
                            view = new HeroShopBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y-8), cityID, buildID, this.frameStyle, this.bannerStyle, this.blankStyle);
                            break;
                        case 71005:
                        case 72005:
                        case 73005:
                            view = new CitySoldierTitle(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y - 8), this.clazz, cityID, this.blankStyle);
                            break;
                        case 71006:
                        case 72006:
                        case 73006:
                            view = new GuildBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y - 8),
                                this.frameStyle, this.bannerStyle);
                            break;
                        case 71007:
                        case 72007:
                        case 73007:
                            view = new HeroBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y - 8), cityID, buildID,
                                        this.frameStyle, this.bannerStyle, this.blankStyle);
                            break;
                        case 71016:
                        case 72016:
                        case 73016:
                            // Both of these value groups use the same ResBox panel.
                            view = new ResBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y - 8), cityID, buildID,
                                        this.frameStyle, this.bannerStyle);
                            break;
                        case 71017:
                        case 72017:
                        case 73017:
                            view = new ResBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y - 8), cityID, buildID,
                                        this.frameStyle, this.bannerStyle);
                            break;
                        default:
                            view = new BuildingBox(new Rect(0, lineRect.y + 8, client.width, client.height - lineRect.y-8), cityID, buildID,
                                    this.frameStyle, this.blankStyle);
                            break;
                    }
                }
            }

            // The timer is restarted only after a successful refresh. A failed lookup returns
            // before this line.
            timer.Start();

            return true;
        }

        protected override void OnSidebar(bool enabled)
        {
            base.OnSidebar(enabled);

            if (timer != null && timer.Logic())
            {
                if (!Update())
                {
                    // The caller is told to close when the tracked city or building disappears.
                    // The view below is not drawn while the cached data is missing.
                    callback(new UIResult(UIResult.CMD.Close, null));
                }
            }
            
            buildInfo.OnGUI(enabled, this.callback);

			GUI2X.Box(lineRect, string.Empty, lineStyle);
			
            // A failed lookup leaves cityData or curBuildData null, and the panel is skipped for
            // that frame.
            if (view != null && this.cityData != null && this.curBuildData != null)
            {
                view.OnGUI(this.cityData, this.curBuildData, enabled);
            }
        }

        public override void Close()
        {
            base.Close();

            // The panel is released and dropped so that a reused sidebar builds a new one.
            if (view != null)
            {
                view.Release();
                view = null;
            }
        }
    }
}
