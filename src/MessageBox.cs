/*
 * Shows at most one message popup at a time: each static Show closes the tracked instance, builds
 * a new box and registers it with the popup manager. Every frame OnWindow draws the wrapped,
 * centered text and, when buttons were given, a row of evenly spaced buttons. A click passes that
 * button's text and the caller's args to the callback, then closes the box. SetTimeout arms a
 * timer that closes the box by itself, which is its only self-closing path when it has no buttons.
 */
using UnityEngine;

public class MessageBox : MyGUI.WindowUI
{
	private static MessageBox instance;
	
	private GUIStyle buttonStyle = GUIStyles.button;
	private GUIStyle labelStyle;
	
	protected string content;
	private string[] btns;
	private Callback callback;
	private object args;
	
	private Core.Timer timeout;

	public class Result
	{
		public string result;
		public object args;
		public Result(string result,object args)
		{
			this.result=result;
			this.args=args;
		}
	}
	public delegate void Callback(Result r);

	/// <summary>
	/// Centers a 200x120 box; an 800x600 screen gives x = (800-200)&gt;&gt;1 = 300 and y =
	/// (600-120)&gt;&gt;1 = 240.
	/// </summary>
	public MessageBox(string content,object args,Callback callback,params string[] btns)
		: this(new Rect((int)(Game.screenWidth - 200) >> 1, (int)(Game.screenHeight - 120) >> 1, 200, 120), content, args, callback, btns)
	{
	}
	public MessageBox(Rect rect,string content, object args,Callback callback, string[] btns) : base(rect,"Message")
	{
		labelStyle = new GUIStyle();
		labelStyle.normal.textColor = Color.white;
		labelStyle.alignment= TextAnchor.MiddleCenter;
		labelStyle.wordWrap = true;
		this.content=content;
		this.callback=callback;
		this.args=args;
		this.btns=btns;
	}

	public static MessageBox Show(string content)
	{
		// With no extra arguments the params array is empty, so the box shows text only and no
		// callback can fire.
		return Show(content,null,null);
	}
	public static MessageBox Show(string content,object args,Callback callback,params string[] btns)
	{
		CloseAll();
		instance=new MessageBox(content,args,callback,btns);
		Game.game.popupManager.AddPopup(instance);
		return instance;
	}
	public static MessageBox Show(Rect rect,string content,object args,Callback callback, params string[] btns)
	{
		CloseAll();
		instance=new MessageBox(rect,content,args,callback,btns);
		Game.game.popupManager.AddPopup(instance);
		return instance;
	}
	public static void CloseAll()
	{
		if(instance!=null)
		{
			instance.Close();
			instance=null;
		}
	}
	
	public void SetTimeout(int timeout)
	{
		this.timeout = new Core.Timer(timeout, 1);
		this.timeout.Start();
	}
	
	protected override void OnWindow (bool enabled)
	{
		base.OnWindow (enabled);
		
		if(timeout!=null&&timeout.Logic())
		{
			Close();
		}
		
		string btn=null;
		if(btns==null || btns.Length==0)
		{
			GUI2X.Label(new Rect(0,0,client.width,client.height),content,labelStyle);
		}
		else
		{
			int btnWidth=64;
			int btnHeight=26;
			
			GUI2X.Label(new Rect(0,0,client.width,client.height-btnHeight-8),content,labelStyle);
			
			
			// The leftover width is split into Length+1 equal gaps; a width of 184 with two
			// 64-wide buttons gives (184-128)/3 = 18, so the buttons sit at x 18 and 100.
			int btnStartX=(int)((client.width-btnWidth*btns.Length)/(btns.Length+1));
			
			int btnPaddingX=btnStartX;
			int btnY=(int)(client.height-btnHeight);

			// The previous GUI.enabled is saved and restored so the disabled state applies only to
			// these buttons.
			bool save=GUI.enabled;
			GUI.enabled=enabled;
			for (int i= 0; i < btns.Length; i++) 
			{
				if (MyGUI.SoundButton.OnGUI(new Rect(btnPaddingX, btnY, btnWidth, btnHeight), btns[i],buttonStyle))
				{
					btn=btns[i];
				}
				btnPaddingX+=btnStartX+btnWidth;
			}
			GUI.enabled=save;
			
			if(btn!=null)
			{
				if(callback!=null)callback(new Result(btn,args));
				btn=null;
				Close();
			}
		}
	}
}
