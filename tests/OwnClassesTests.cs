/*
 * Checks several game classes on their own, outside the full game flows: saved settings that reach
 * a new SaveData and the prefs file, a timer driven by a stepped clock, Rect extension math, 2D
 * camera pan, zoom and clamping, and when the rating window is offered. The static constructor
 * points PLAYERPREFS_FILE at a fresh temporary file unless the environment already names one, so
 * settings saved here go to a file for this run. The tests share static state (SaveData.saveData,
 * Game.game, Time), so the timer test puts the clock back when it is done.
 */
using System;
using System.IO;
using Data;
using MyGUI;
using MyGUI.Share;
using Scene;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OwnClassesTests
    {
        /// <summary>
        /// Runs once, before the first test instance is created; an existing PLAYERPREFS_FILE
        /// setting is left as it is.
        /// </summary>
        static OwnClassesTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")))
                Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "owncl-" + Guid.NewGuid() + ".txt"));
        }

        [Fact]
        public void SaveDataKeepsSettingsForTheNextStart()
        {
            // A new name on each run means a value left in the file by an earlier run cannot
            // satisfy the checks.
            string server = "S" + Guid.NewGuid().ToString("N");
            SaveData.saveData.LastServer = server;
            SaveData.saveData.UserEvent[42] = new System.Collections.Generic.List<string> { "42", "7", "Facebook" };
            // Changing the list inside the dictionary does not go through a setter; assigning the
            // dictionary back to the property does, and the new SaveData below must read the entry
            // back.
            SaveData.saveData.UserEvent = SaveData.saveData.UserEvent;

            SaveData next = new SaveData();
            Assert.Equal(server, next.LastServer);
            Assert.Equal("Facebook", next.UserEvent[42][2]);
            // The file holds each setting as its key, a tab, then its value.
            Assert.Contains("LastServer\t" + server, File.ReadAllText(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")));
        }

        [Fact]
        public void ATimerKeepsTimeAtSixtyFramesASecond()
        {
            // 1000 ms is 60 frames of 16.7 ms; the part of a millisecond each frame leaves over
            // still counts, so the timer fires on the frame after. The clock starts at 0, as a
            // game does: the earlier tests' thousands of seconds leave a float clock too coarse.
            float before = Time.time;
            Time.Step(-before);
            Core.Timer timer = new Core.Timer(1000);
            timer.Start();
            int frames = 0;
            do
            {
                Time.Step(1 / 60f);
                frames++;
            } while (!timer.Logic() && frames < 100);
            // Steps the clock back by the same amount, so later tests see it where it was, and
            // does so before the range check so a failure still restores it.
            Time.Step(before);
            Assert.InRange(frames, 60, 61);
        }

        [Fact]
        public void RectExtensionsOnOverlappingAndApartRects()
        {
            // a covers x 0..100 and y 0..50, and b covers x 60..160 and y 20..120, so they overlap
            // at x 60..100 and y 20..50, a 40 by 30 rect; apart starts at x 200, right of a's edge
            // at 100.
            Rect a = new Rect(0, 0, 100, 50), b = new Rect(60, 20, 100, 100), apart = new Rect(200, 0, 10, 10);
            Assert.Equal(new Rect(60, 20, 40, 30), a.Intersect(b));
            Assert.True(a.IntersectsWith(b));
            Assert.False(a.IntersectsWith(apart));
            Rect none = RectExtension.Intersect(a, apart);
            // For rects that do not touch, only an empty size is required, not any particular
            // position.
            Assert.True(none.width == 0 || none.height == 0);
            Assert.Equal(new Rect(5, -5, 100, 50), a.Offset(new Vector2(5, -5)));
            Assert.Equal(new Rect(1, 1, 100, 50), a.Offset(1, 1));
            Assert.Equal(new Rect(0, 0, 200, 100), a.Scale(new Vector2(2, 2)));
        }

        [Fact]
        public void CameraFollowsDragAndZoomOverItsStage()
        {
            // The screen size is set before the Stage is built; at scale 2 the 480-wide screen
            // covers 240 world units, which is asserted below.
            Game.screenWidth = 480;
            Game.screenHeight = 320;
            Stage stage = new Stage();
            stage.worldWidth = 2000;
            stage.worldHeight = 1000;
            Camera2D camera = stage.camera;
            camera.SetPosCenter(1000, 500);
            Assert.Equal(new Vector2(1000, 500), camera.Center);

            // A drag of (-30, 20) on screen moves the camera the other way, divided by the zoom (CityScene).
            camera.SetScale(2);
            Assert.Equal(new Vector2(1000, 500), camera.Center);
            Assert.Equal(240, camera.width);
            // 30/2 and -20/2 move the center from 1000,500 by 15 and -10, to 1015,490.
            camera.MovePos(30 / camera.scale, -20 / camera.scale);
            Assert.Equal(new Vector2(1015, 490), camera.Center);

            // A touch point maps to the world and back through Trans.
            Vector2 world = camera.ScreenToWorld(new Vector2(100, 60));
            Vector3 screen = camera.Trans.MultiplyPoint3x4(new Vector3(world.x, world.y, 0));
            Assert.Equal(100f, screen.x, 3);
            Assert.Equal(60f, screen.y, 3);
            Assert.True(camera.WorldRect.Contains(world));

            // The view stays inside the world.
            camera.MovePos(-5000, 5000);
            Assert.Equal(0f, camera.x);
            // The view is clamped at its edges: x to 0, and y to the world height 1000 minus the
            // view height 320/2 = 160, which gives 840.
            Assert.Equal(1000 - 160f, camera.y);
        }

        [Fact]
        public void ShareManagerOffersRatingOnceAfterTheTutorial()
        {
            GameHarness.Start();
            // The popup list is cleared, and a fresh UserData with CurNewerTask 91001 stands for a
            // tutorial still running, so counts start at 0.
            Game.game.popupManager.Clear();
            GameData.gameData.Logined = true;
            GameData.gameData.userData = new UserData();
            GameData.gameData.userData.CurNewerTask = 91001;
            SaveData.saveData.RateShown = false;
            ShareManager share = new ShareManager();
            share.Init();

            share.Logic(true);
            Assert.Equal(0, Game.game.popupManager.Count);

            GameData.gameData.userData.CurNewerTask = 0;
            // With the tutorial done (CurNewerTask 0), a false argument still opens nothing; only
            // true brings up exactly one RateUI.
            share.Logic(false);
            Assert.Equal(0, Game.game.popupManager.Count);
            share.Logic(true);
            Assert.IsType<RateUI>(Assert.Single(Game.game.popupManager.popupWindows));

            Game.game.popupManager.Clear();
            share.Logic(true);
            // Once the window has been shown, neither the same ShareManager nor a new one opens it
            // again, so the shown state is not held by the instance alone.
            share = new ShareManager();
            share.Init();
            share.Logic(true);
            Assert.Equal(0, Game.game.popupManager.Count);
        }
    }
}
