/*
 * Draws the planet scene's tiled world, the sidebar for the selected city and the minimap.
 * BigStage repeats its one loaded map over a grid of cells. It clones a copy when a cell nears the
 * camera and drops it when the cell leaves, raising a callback each time with an id for the cell.
 * CityInfo reads the planet's selected city on every GUI pass and offers actions that depend on
 * who holds that city. PlanetMiniMap scales world positions down to mark cities and the camera's
 * view.
 */
using System;
using UnityEngine;
using Data.Classes;
using Data;
using MyGUI;

namespace Scene.Planet
{
	public class BigStage : Stage
	{
		public delegate void GridLRCallback(int id);
			
		public int bigGridCountX = 0;
		public int bigGridCountY = 0;
				
		private int bigGridWidth = 0;
		private int bigGridHeight = 0;
		public Map[][] bigMaps = null;
		
		private GridLRCallback OnLoadGrid = null;
		private GridLRCallback OnReleaseGrid = null;
		
		public BigStage(GridLRCallback OnLoadGrid, GridLRCallback OnReleaseGrid)
		{
			this.OnLoadGrid = OnLoadGrid;
			this.OnReleaseGrid = OnReleaseGrid;
		}
		
		/// <summary>
		/// Each cell is the size of the map loaded by the base LoadStage, and the world is that
		/// size times the cell counts: a 1000×800 map in a 4×3 grid gives a 4000×2400 world. The
		/// cells start empty and Render fills them.
		/// </summary>
		public void LoadStage(string root, string stageName, int bigGridCountX, int bigGridCountY)
		{
			LoadStage(root, stageName);
			
			this.bigGridCountX = bigGridCountX;
			this.bigGridCountY = bigGridCountY;
			
			if (map != null) {
				this.bigGridWidth = map.width;
				this.bigGridHeight = map.height;
			}
			
			bigMaps = new Map[bigGridCountY][];
			
			for (int y = bigGridCountY - 1; y >= 0; --y) {
				bigMaps[y] = new Map[bigGridCountX];
			}
			this.worldWidth = bigGridWidth * bigGridCountX;
			this.worldHeight = bigGridHeight * bigGridCountY;
		}
		
		public override void Render()
		{
			Matrix4x4 m = camera.Trans;
			Rect clip = camera.WorldRect;

			// Cells are drawn up to half a view beyond each edge of the view, so they load before
			// they scroll in. With cells 1000 wide, a view from x 1800 to 2400 and a camera width
			// of 600, bx = 1500/1000 = 1 and ex = 2700/1000 = 2.
			int bx = ((int)clip.x - (camera.width >> 1)) / bigGridWidth;
			int ex = ((int)clip.xMax + (camera.width >> 1)) / bigGridWidth;
			int by = ((int)clip.y - (camera.height >> 1)) / bigGridHeight;
			int ey = ((int)clip.yMax + (camera.height >> 1)) / bigGridHeight;

			for (int y = bigGridCountY - 1; y >= 0; --y) {
				for (int x = bigGridCountX - 1; x >= 0; --x) {
					Map bigMap = bigMaps[y][x];
					
					if (x < bx || x > ex || y < by || y > ey) {
						if (bigMap != null) {
							bigMaps[y][x] = null;
							
							if (OnReleaseGrid != null) {
								// A cell id is the one-based column times 100 plus the one-based
								// row, so column 2, row 0 gives 301.
								OnReleaseGrid((x + 1) * 100 + y + 1);
							}
						}
						continue;
					}
					
					if (bigMap == null) {
						// A cell coming into range gets its own clone of the stage map, placed at
						// the cell's world offset, before the load callback is raised.
						bigMap = map.Clone();
						bigMap.x = x * bigGridWidth;
						bigMap.y = y * bigGridHeight;
						bigMaps[y][x] = bigMap;
						
						if (OnLoadGrid != null) {
							OnLoadGrid((x + 1) * 100 + y + 1);
						}
					}

					bigMap.Render(m, clip);
				}
			}
		}
	}
	
	public class CityInfo : SidebarBaseEx
	{
		public PlanetScene planet;
		
		private CityIcon cityIcon;
		private string serialNo;

		public CityInfo(PlanetScene planet) : base(new Rect(Game.screenWidth, 0, 200, Game.screenHeight))
		{
			this.planet = planet;
			cityIcon = new CityIcon();
		}
		
		protected override void OnSidebar(bool enabled)
		{
			base.OnSidebar(enabled);
			
			Rect rect = new Rect(0, 0, client.width, 80);
			// The city is read again on every pass, so the panel follows the planet's selection.
			// With no city, only the empty header, the divider and the filler are drawn.
			CityData cityData = planet.selectedCityData;
		
			GUI2X.BeginGroup(rect, frameStyle);
			
			if (cityData != null) {
				Rect r = new Rect(8, 10, 60, 60);
				
				cityIcon.OnGUI(r, cityData.Class);
				
				r.x = r.xMax + 8;
				r.width = rect.width - r.x;
				r.height = 14;
				
				GUI2X.Label(r, cityData.CityName, textStyleL);
				r.y += 16;

				GUI2X.Label(r, "Player: " + cityData.RoleName, GUIStyles.textFieldWhite);
				r.y += 16;
				
				GUI2X.Label(r, "Guild: " + cityData.GuildName, GUIStyles.textFieldWhite);
				r.y += 16;

				Vector2 Loc = cityData.PosOfWorld;
				// The world position is divided by 10 in integer division, so (1234, 560) shows as
				// 123, 56.
				GUI2X.Label(r, "Loc: " + (int)Loc.x / 10 + ", " + (int)Loc.y / 10, GUIStyles.textFieldWhite);
			}
			
			GUI2X.EndGroup();
			
			rect.y = rect.yMax + 4;
			rect.height = 4;
			
			GUI2X.Box(rect, string.Empty, lineStyle);
			
			if (cityData != null) {
				// While the sidebar is disabled, the buttons are drawn greyed out. GUI.enabled is
				// set back to true afterwards.
				GUI.enabled = enabled;
					
				rect.y = rect.yMax + 4;
				rect.height = 32;
				
				// The buttons stack 4 pixels apart. For the user's own city, Abandon sends the
				// delete command only after the confirmation returns Yes.
				if (cityData.RoleID == GameData.gameData.userData.RoleID) {
					if (SoundButton.OnGUI(rect, "Dispatch", GUIStyles.button)) {
						Game.game.popupManager.AddPopup(new TranspotUI(cityData));
					}

					rect.y = rect.yMax + 4;

					if (SoundButton.OnGUI(rect, "Enter", GUIStyles.button))
					{
						Game.game.ChangeScene(new City.CityScene(), cityData.CityID);
					}
					rect.y = rect.yMax + 4;

					if (SoundButton.OnGUI(rect, "Abandon", GUIStyles.button))
					{
						new MessageBox("Do you want to abandon this base?", null, (i) =>
						{

							if (i.result == "Yes")
							{
								GameData.gameData.SendCmd(GameCmd.My_CityDel, true, cityData.CityID);
							}

						}, "Yes", "No").AddToPopup();
					}
				}
				else if (cityData.RoleID == 0) {
					// RoleID 0 marks an unowned city, and this panel offers only combat against
					// it.
					if (SoundButton.OnGUI(rect, "Combat", GUIStyles.button)) {
						Game.game.popupManager.AddPopup(new AttackEmptyCityUI(cityData));
					}
				}
				else {
					// A city counts as the same guild when GuildID is positive and the guild names
					// are equal. Such a city gets help with defense instead of combat and delay.
					if (GameData.gameData.userData.GuildID > 0 && GameData.gameData.userData.GuildName == cityData.GuildName) {
						if (SoundButton.OnGUI(rect, "Player", GUIStyles.button)) {
							(new InfoRoleUI(cityData.RoleID)).AddToPopup();
						}
						
						rect.y = rect.yMax + 4;
						
						if (SoundButton.OnGUI(rect, "Help Defense", GUIStyles.button)) {
							Game.game.popupManager.AddPopup(new DefenseCityUI(cityData));
						}
					}
					else {
						if (SoundButton.OnGUI(rect, "Player", GUIStyles.button)) {
							(new InfoRoleUI(cityData.RoleID)).AddToPopup();
						}
						
						rect.y = rect.yMax + 4;

						if (SoundButton.OnGUI(rect, "Combat", GUIStyles.button))
						{
							Game.game.popupManager.AddPopup(new AttackCityUI(cityData));
						}

						rect.y = rect.yMax + 4;

						if (SoundButton.OnGUI(rect, "Delay", GUIStyles.button2))
						{
							(new ConsumeUI(PointFuncData.FuncIDs.Res_Delay, (GameEventArgs args) => { }, cityData.CityID)).AddToPopup();
						}
					}
				}
				
				GUI.enabled = true;
			}
			
			rect.y = rect.yMax + 4;
			rect.height = client.height - rect.y;
			
			GUI2X.Box(rect, string.Empty, blankStyle);
		}
	}
	
	public class PlanetCitySprt : Sprite2D
	{
		public int mapID;
		public int cityID;
		
		public PlanetCitySprt()
		{
		}
	}
	
	public class PlanetMiniMap
	{	
		private Texture2D point;
		private GUIStyle bgStyle;
		private GUIStyle locStyle;
		private Texture2D white;
		
		public PlanetMiniMap()
		{
			point = (Texture2D)Resources.Load("gui/miniMap/bg", typeof(Texture2D));
			white = (Texture2D)Resources.Load("gui/white", typeof(Texture2D));

			bgStyle = new GUIStyle();
			bgStyle.normal.background = point;
			bgStyle.border = new RectOffset(3, 3, 3, 3);
			locStyle = new GUIStyle(GUIStyles.textFieldWhite);
			locStyle.alignment = TextAnchor.LowerRight;
			locStyle.padding = new RectOffset(0,2,0,0);
		}
		
		public void OnGUI(Rect rect, int planetID, BigStage stage)
		{
			Color oldColor = GUI.color;
			// The y axis uses this width-based scale too. With a rect 200 wide and a world 4000
			// wide the scale is 0.05, so a city at (1200, 600) is marked at (58.5, 29).
			float scale = rect.width / stage.worldWidth;
			GUI.color = new Color(255f, 0f, 255f, 50f);

			GUI2X.BeginGroup(rect, bgStyle);
			GUI.color = new Color(255f, 255f, 0f, 50f);
			foreach (CityData cityData in GameData.gameData.userData.Citys.Values)
			{
				if (cityData.PlanetID != planetID)
				{
					continue;
				}

				GUI2X.DrawTexture(new Rect(cityData.PosOfWorld.x * scale - 1.5f, cityData.PosOfWorld.y * scale - 1f, 2, 2), white);
			}

			GUI.color = new Color(255f, 0f, 255f, 50f);
			// The camera box is placed at the truncated camera position, and its size is the view
			// size rounded up, both in minimap pixels.
			GUI2X.Box(new Rect((int)(stage.camera.x * scale), (int)(stage.camera.y * scale), 
				Mathf.Ceil(stage.camera.width * scale), Mathf.Ceil(stage.camera.height * scale)), string.Empty, bgStyle);
				
			GUI2X.EndGroup();

			GUI.color = oldColor;
			
			Vector2 Loc = stage.camera.Center;
			// The corner label shows the camera centre in world units divided by 10, in the same
			// format as the city location in CityInfo.
			GUI2X.Label(rect, (int)Loc.x / 10 + ", " + (int)Loc.y / 10, locStyle);
		}
	}
}
