/*
 * Gives access to the game's sound clips, loading each one from Resources under audio/ the first
 * time it is used and keeping it in a static field.
 */
using UnityEngine;

public static class Sound {
	private static AudioClip _button, _buildSelect, _zBuild, _pBuild, _collect, _title, _game, _combat,
		_chatMsg, _sliderIn, _sliderOut;

	public static AudioClip title {
		get {
			// The null check runs on every access, so a clip that failed to load is looked up
			// again next time instead of being cached as missing.
			if (_title == null) {
				_title = Resources.Load("audio/title", typeof(AudioClip)) as AudioClip;
			}
			return _title;
		}
	}

	public static AudioClip game {
		get {
			if (_game == null) {
				_game = Resources.Load("audio/game", typeof(AudioClip)) as AudioClip;
			}
			return _game;
		}
	}

	public static AudioClip combat {
		get {
			if (_combat == null) {
				_combat = Resources.Load("audio/combat", typeof(AudioClip)) as AudioClip;
			}
			return _combat;
		}
	}

	public static AudioClip chatMsg {
		get {
			if (_chatMsg == null) {
				_chatMsg = Resources.Load("audio/chatMsg", typeof(AudioClip)) as AudioClip;
			}
			return _chatMsg;
		}
	}

	public static AudioClip sliderIn {
		get {
			if (_sliderIn == null) {
				_sliderIn = Resources.Load("audio/sliderIn", typeof(AudioClip)) as AudioClip;
			}
			return _sliderIn;
		}
	}

	public static AudioClip sliderOut {
		get {
			if (_sliderOut == null) {
				_sliderOut = Resources.Load("audio/sliderOut", typeof(AudioClip)) as AudioClip;
			}
			return _sliderOut;
		}
	}

	/// <summary>
	/// Button and Collect follow the same lazy pattern and load audio/button and audio/collect.
	/// </summary>
	public static AudioClip Button {
		get {
			if (_button == null) {
				_button = Resources.Load("audio/button", typeof(AudioClip)) as AudioClip;
			}
			return _button;
		}
	}

	public static AudioClip Collect {
		get {
			if (_collect == null) {
				_collect = Resources.Load("audio/collect", typeof(AudioClip)) as AudioClip;
			}
			return _collect;
		}
	}
}
