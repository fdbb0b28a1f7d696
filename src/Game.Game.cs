/*
 * Runs the game as a single MonoBehaviour that owns the current scene, popups, broadcast UI and
 * battle processor. Start wires audio, screen scaling, managers and the login scene. FixedUpdate
 * runs input, network, scene and battle logic. Update renders and measures frame rate, and OnGUI
 * draws scene, broadcast, popups and tutorial in that order. Scene input is allowed only when the
 * tutorial permits it, no popup is open and the screen is unlocked. Scenes change by replacement,
 * or by push and pop on two parallel stacks. A server disconnect triggers an automatic re-entry
 * attempt.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Scene;
using Core;
using Data;
using MyGUI;
using Scene.Login;
using Scene.War;

public class Game : MonoBehaviour {

    /// <summary>
    /// Set in Start and used as the global access point, for example by GUITouch.DragDelta for
    /// guiScale.
    /// </summary>
    public static Game game;
    public static int screenWidth;		// GUI width

    public static int screenHeight;		// GUI height
    /// <summary>
    /// Uniform scale from GUI units to screen pixels, computed in SetScreen.
    /// </summary>
    public Vector3 guiScale = Vector3.one;
    
    
    public static AudioSource sfxSource;
    public static AudioSource bgmSource;
    
    public IScene scene;
    
    public PopupManager popupManager;
	private BroadcastUI broadcastUI;	
    public BattleProcessor battleProcessor;
    
    private bool lockScreen = false;   
    
    public static event GlobalEventHandler OnRestStaticValue;
    
    private static List<string> onScreenDebugLogs = new List<string>();

    public static void OnScreenDebugLog(string info)
    {
        // Keeps only the 15 newest lines by dropping the oldest before adding.
        if(onScreenDebugLogs.Count >= 15)
            onScreenDebugLogs.RemoveAt(0);
        onScreenDebugLogs.Add(info);
    }

	// Use this for initialization
	void Start () {
	 
        game = this;
        
        GameData.OnGameDataCreate += GameData_OnGameDataCreate;
        
        // Needs at least two AudioSource components on this object: the first plays music and the
        // second plays effects.
        AudioSource[] audios = GetComponents<AudioSource>();
        bgmSource = audios[0];
        sfxSource = audios[1];
        bgmSource.mute = SaveData.saveData.Bgm == false;
        sfxSource.mute = SaveData.saveData.Sfx == false;
        
        // The GUI height is fixed first because SetScreen derives the width from it.
        screenHeight = 320;
        SetScreen();
        
        popupManager = new PopupManager();
        battleProcessor = new BattleProcessor();
		AccountData.gameCenter.Login();
		
		MyGUI.Share.ShareManager.instance.Init();
        
        ChangeScene(new LoginScene(), null);
        
		timeleft = updateInterval;
        broadcastUI = new BroadcastUI();
        
        NativeBinding.clearLocacleNotificationNum();
        
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            NativeBinding.tjInit("YOUR_IOS_APP_ID", "YOUR_IOS_SECRET_KEY");
        }
        else if(Application.platform == RuntimePlatform.Android)
        {
            NativeBinding.tjInit("YOUR_ANDROID_APP_ID", "YOUR_ANDROID_SECRET_KEY");
        }
	}
    
    
    int lastScreenWidth;
    int lastScreenHeight;
    /// <summary>
    /// On a 1136x640 screen, screenWidth is ceil(320*1136/640) = 568 and s is 640/320 = 2, or
    /// 640/640 = 1 when is2X is set. The camera matrix rotates 180° about X, which flips y, and
    /// centres the view on world point (160·aspect, 160).
    /// </summary>
    void SetScreen()
    {
        // Stored so FixedUpdate can detect a resolution change and call SetScreen again.
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
        
        screenWidth = Mathf.CeilToInt((float)screenHeight * (float)Screen.width / Screen.height);
        
		Camera.mainCamera.worldToCameraMatrix = Matrix4x4.TRS(new Vector3(-160f * ((float)Screen.width / (float)Screen.height), 160, 0), Quaternion.AngleAxis(180, Vector3.right), Vector3.one);
		float s = GUI2X.is2X ? (float)Screen.height / (2 * screenHeight) : (float)Screen.height / screenHeight;
        guiScale = new Vector3(s, s, 1);
    }
    

    /// <summary>
    /// Runs once the GameData instance exists, so the handlers attach to that instance.
    /// </summary>
    void GameData_OnGameDataCreate ()
    {
        GameData.gameData.OnSendCmdReturn += new GameEventHandler(gameData_OnSendCmdReturn);
        GameData.gameData.OnDisconnect  += new GameEventHandler(gameData_OnDisconnect);
        
        battleProcessor.Stop();
    }
    
    public void RestStaticValue()
    {
        if(OnRestStaticValue != null)
            OnRestStaticValue();
    }

    void gameData_OnDisconnect(GameEventArgs e)
    {
        
        battleProcessor.Stop();
        
        // On the login scene a disconnect only stops the battle processor.
        if(scene != null && scene is LoginScene == false)
        {
            
            // When this box's callback runs, it drops any pending re-entry handlers and returns to
            // the login scene.
            MessageBox.Show("You have been disconnected from the server. Reconnecting...", null, delegate(MessageBox.Result r) {
                
                EnterGame_EventRemove();
                ChangeScene(new LoginScene(), null);
                
            }, "Cancel");
            
            //reconnect
            if(AccountData.cylero.Logined || ((AccountData.cylero.state != Cylero.State.Logining) && AccountData.gameCenter.Logined))
            {

                // Handlers are attached before EnterGame so the reply is caught. Each handler
                // detaches both, so they fire once per attempt. In the default case nothing is
                // sent and they stay attached.
                EnterGame_EventAdd();

                switch (LoginScene.useAccount)
                {
                    case LoginScene.UseAccount.GameCenter:
                        GameData.gameData.EnterGame("", "1", AccountData.gameCenter.uid);
                        break;
                    case LoginScene.UseAccount.Cylero:
                        GameData.gameData.EnterGame(AccountData.cylero.uid, "1", "");
                        break;
                    default:
                        break;
                }

            } 

        }
    }

    void EnterGame_EventAdd()
    {
        GameData.gameData.OnEnterGameSucc += HandleGameDatagameDataOnEnterGameSucc;
        GameData.gameData.OnEnterGameFail += HandleGameDatagameDataOnEnterGameFail;
    }

    void EnterGame_EventRemove()
    {
        GameData.gameData.OnEnterGameSucc -= HandleGameDatagameDataOnEnterGameSucc;
        GameData.gameData.OnEnterGameFail -= HandleGameDatagameDataOnEnterGameFail;
    }

    /// <summary>
    /// Closes every message box, including the reconnect notice, and resumes battle processing.
    /// </summary>
    void HandleGameDatagameDataOnEnterGameSucc(GameEventArgs e)
    {
        EnterGame_EventRemove();
        MessageBox.CloseAll();
        game.battleProcessor.Start();
    }

    void HandleGameDatagameDataOnEnterGameFail(GameEventArgs e)
    {
        EnterGame_EventRemove();
        MessageBox.Show(e.message.ToNormal(), null, delegate(MessageBox.Result r) { ChangeScene(new LoginScene(), null); }, "OK");
    }


    /// <summary>
    /// A code of "0" is treated as success. Other codes are shown only while logged in and only
    /// when the message is non-empty.
    /// </summary>
    void gameData_OnSendCmdReturn(GameEventArgs e)
    {
       if(GameData.gameData.Logined == true && e.code != "0")
		{
			string errMsg = (e.message ?? string.Empty).ToNormal();
			if(string.IsNullOrEmpty(errMsg) == false)
			{
				MessageBox.Show(errMsg, null, null, "OK");
				Debug.LogWarning(e.code + ":" + e.message);
			}
		}
    }
    
    /// <summary>
    /// While locked, scene logic, scene GUI, broadcast UI and popups are all disabled.
    /// </summary>
    public void LockScreen()
    {
        lockScreen = true;
    }

    public void UnlockScreen()
    {
        lockScreen = false;
    }
    
    float updateInterval = 1.0F;
 
    private float accum   = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft;
    private string fps = string.Empty;
    
    void Update()
    {
       // Depth resets every frame before the scene draws, and the batch is flushed once after it.
       Image2D.zBuffer = 0;
        if(scene != null)
        {
            scene.Render();
        }
        
        DrawBatch.batch.Flush();
        
        timeleft -= Time.deltaTime;
		// At 60 frames of 1/60 s with timeScale 1, accum reaches 3600 over 60 frames, giving
		// "60.00".
		accum += Time.timeScale/Time.deltaTime;
		++frames;
 
		// Interval ended - update FPS text and start new interval
		if( timeleft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			fps = (accum/frames).ToString("f2");
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
    }

	void FixedUpdate () {
        // Catches rotation or resize and rebuilds the scale and camera matrix before any logic
        // runs.
        if (lastScreenWidth != Screen.width
            || lastScreenHeight != Screen.height)
        {
            SetScreen(); 
        }
	    Touch.Logic();
        GameData.gameData.Logic();
        if(scene != null)
            scene.Logic(TutorialManager.Logic() && popupManager.Count == 0 && lockScreen == false);
        battleProcessor.Logic();
	}

	void OnGUI () {
       
        // Makes all GUI drawing use the 320-high GUI coordinate space.
        GUI.matrix = Matrix4x4.Scale(guiScale);
        
        // Must come before any drawing code reads GUITouch state in this pass.
        GUITouch.Logic();
        
        bool tutorialContinue = TutorialManager.CheckOnGUI();
        bool sceneEnable = tutorialContinue && popupManager.Count == 0 && lockScreen == false;
        GUI.skin.font = GUIStyles.midFont;
        GUI.enabled = true;
        if(scene != null)
        {
            scene.OnGUI(sceneEnable);
        }
        // Re-enabled before each layer because the previous layer may leave GUI.enabled false.
        GUI.enabled = true;
        broadcastUI.OnGUI(sceneEnable);
        GUI.enabled = true;
        // Popups ignore the popup count, since they are the ones being counted.
        popupManager.OnGUI(lockScreen == false && tutorialContinue);
        GUI.enabled = true;
        TutorialManager.OnGUI();
        
		GUI.Label(new Rect(0, 20, 480, 400), string.Join("\n", onScreenDebugLogs.ToArray()));
    }
    
    /// <summary>
    /// Both stacks are pushed and popped together, so each saved scene keeps its own popup manager.
    /// </summary>
    Stack<IScene> sceneStack = new Stack<IScene>();
    Stack<PopupManager> popupManagerStack = new Stack<PopupManager>();
    /// <summary>
    /// The old scene is released and popups are cleared before the new scene's Init runs. Scenes
    /// saved on the stack are not released here. A null scene leaves nothing active.
    /// </summary>
    public void ChangeScene(IScene scene, object args)
    {
        if(this.scene != null)
        {
            this.scene.Release();
            this.scene = null;
        }
        
        popupManager.Clear();
        
        Resources.UnloadUnusedAssets();
        
        if(scene != null)
        {
            scene.Init(args);
        }
        
        this.scene = scene;
    }
    
    /// <summary>
    /// The current scene is saved without Release, and the pushed scene gets a fresh popup manager.
    /// </summary>
    public void PushScene(IScene scene, object args)
    {
        Debug.Log("PushScene");
        
        if(this.scene != null)
        {
            sceneStack.Push(this.scene);
            this.scene = null;
        }
        
        popupManagerStack.Push(popupManager);
        
        Resources.UnloadUnusedAssets();
        
        if(scene != null)
        {
            scene.Init(args);
        }
        
        popupManager = new PopupManager();
        
        this.scene = scene;
    }
    
    /// <summary>
    /// The restored scene is not initialised again. With an empty stack, scene stays null and the
    /// current popup manager is kept.
    /// </summary>
    public void PopScene()
    {
        if(scene != null)
        {
            scene.Release();
            scene = null;
        }
        
        Resources.UnloadUnusedAssets();
        
        if(sceneStack.Count > 0)
        {
            scene = sceneStack.Pop();
        }
        
        if(popupManagerStack.Count > 0)
        {
            popupManager = popupManagerStack.Pop();
        }
    }
}
